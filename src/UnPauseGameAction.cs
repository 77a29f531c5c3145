/*
 * A game action that completes at once. On initialization it calls Game.Pause only when the state
 * is GamePause, and per update it does nothing.
 */
using UnityEngine;

public class UnPauseGameAction : GameAction
{
	public override GameActionType Actiontype
	{
		get { return GameActionType.Common; }
	}

	protected override void InitializeInternal()
	{
		if (Game.State == GameLogic.EGameState.GamePause)
		{
			Game.Pause();
		}
	}

	public override bool IsComplete
	{
		get { return true; }
	}

	public override void UpdateAction(float dt)
	{

	}
}
