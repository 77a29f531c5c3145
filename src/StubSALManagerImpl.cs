/*
 * Logging implementation of the manager interface that calls the registered actions synchronously.
 * Request runs the received action and Store runs the stored action before returning true, while
 * Reset only logs.
 */
using System;
using UnityEngine;

public class StubSALManagerImpl : ISALManagerImpl
{
	private Action _onStatsReceived;

	private Action _onStatsStored;

	private Action<string, uint, uint> _onAchievementsStored;

	public void SetCallbacks(Action onStatsReceived, Action onStatsStored, Action<string, uint, uint> onAchievmentsStored)
	{
		_onStatsReceived = onStatsReceived;
		_onStatsStored = onStatsStored;
		_onAchievementsStored = onAchievmentsStored;
		Debug.Log("StubSALManagerImpl::SetCallbacks");
	}

	public bool Store()
	{
		Debug.Log("StubSALManagerImpl::Store");
		if (_onStatsStored != null)
		{
			_onStatsStored();
		}
		return true;
	}

	public bool Request()
	{
		Debug.Log("StubSALManagerImpl::Request");
		if (_onStatsReceived != null)
		{
			_onStatsReceived();
		}
		return true;
	}

	public bool Reset(bool includingAchievments = true)
	{
		Debug.Log("StubSALManagerImpl::Reset " + includingAchievments);
		return true;
	}

	/// <summary>
	/// Lets the debug panel trigger the achievement action directly; SetCallbacks must have run
	/// first.
	/// </summary>
	public void OnAchievementStored(string id, uint curProgress, uint maxProgress)
	{
		_onAchievementsStored(id, curProgress, maxProgress);
	}
}
