/*
 * Runs a generic finite-state machine: each State pairs an id with optional Enter, Leave, Update
 * and Transition callbacks. Each Update call runs the current state's Update and asks its
 * Transition for the next id. When that id differs, the machine leaves the current state, records
 * PreviousStateId and enters the new state.
 */
using System;
using System.Collections.Generic;

public class Fsm<TEnum>
{
	public delegate void OnUpdateDelegate();
	public delegate void OnEnterDelegate();
	public delegate void OnLeaveDelegate();
	public delegate TEnum OnTransitionDelegate();

	public class State
	{
		public TEnum StateId;
		public OnEnterDelegate Enter = null;
		public OnLeaveDelegate Leave = null;
		public OnUpdateDelegate Update = null;
		public OnTransitionDelegate Transition = null;
	}

	/// <summary>
	/// The last state whose id equals inState becomes current, and its Enter runs here before any
	/// Update.
	/// </summary>
	public Fsm(List<State> inStates, TEnum inState)
	{
		_states = inStates;
		for (int i = 0; i < _states.Count; ++i)
		{
			if (EqualityComparer<TEnum>.Default.Equals(_states[i].StateId, inState))
			{
				_state = _states[i];
			}
		}

		if (_state.Enter != null)
		{
			_state.Enter();
		}
	}

	public TEnum PreviousStateId
	{
		get;
		private set;
	}
	
	public float TimeInState
	{
		get { return _timeInState; }
	}

	public TEnum GetStateId()
	{
		return _state.StateId;
	}

	/// <summary>
	/// An id with no matching state falls back to the first state in the list.
	/// </summary>
	private State GetState(TEnum inStateId)
	{
		for (int i = 0; i < _states.Count; ++i)
		{
			if (EqualityComparer<TEnum>.Default.Equals(_states[i].StateId, inStateId))
			{
				return _states[i];
			}
		}

		return _states[0];
	}

	/// <summary>
	/// A state without Transition stops the machine: false is returned before its Update callback
	/// runs, though time keeps accumulating.
	/// </summary>
	public bool Update(float deltaTime)
	{
		_timeInState += deltaTime;

		if (_state != null)
		{
			if (_state.Transition == null)
			{
				return false;
			}

			if (_state.Update != null)
			{
				_state.Update();
			}

			TEnum nextStateId = _state.Transition();

			if (!EqualityComparer<TEnum>.Default.Equals(_state.StateId, nextStateId))
			{
				_timeInState = 0.0f;
				if (_state.Leave != null)
				{
					_state.Leave();
				}

				PreviousStateId = _state.StateId;
				_state = GetState(nextStateId);

				if (_state.Enter != null)
				{
					_state.Enter();
				}
			}
		}

		return true;
	}

	private List<State> _states;
	private State _state;
    private float _timeInState;
}
