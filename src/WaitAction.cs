/*
 * Game actions that wait. WaitAction counts waitTime down by each update's dt and is complete once
 * the timer reaches zero. WaitOfPause, once complete, also calls Game.Pause whenever the state
 * differs from expectedState.
 */
using UnityEngine;

public class WaitAction : GameAction
{
	public float waitTime;

	float _timer;

	public override GameActionType Actiontype
	{
		get { return GameActionType.Common; }
	}

	protected override void InitializeInternal()
	{
		// A waitTime of zero or less makes the action complete at the first check.
		_timer = waitTime;
		this.InitWaitInternal();
	}

	public override void UpdateAction(float dt)
	{
		if (_timer > 0)
		{
			_timer -= dt;
		}
	}

	public override bool IsComplete
	{
		get { return this.CompleteInteral(); }
	}

	protected virtual bool CompleteInteral()
	{
		return _timer <= 0;
	}

	protected virtual void InitWaitInternal()
	{

	}
}

public class WaitOfPause : WaitAction
{
	public GameLogic.EGameState expectedState;
	protected override bool CompleteInteral()
	{
		var result = base.CompleteInteral();
		// This check repeats on every read of IsComplete after the timer ends.
		if (result && Game.State != expectedState)
		{
			Game.Pause();
		}

		return result;
	}
}
