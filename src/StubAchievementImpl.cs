/*
 * Logs each call. Load reports every achievement as not achieved with an empty name and
 * description, and both methods return true.
 */
using UnityEngine;

public class StubAchievementImpl : IAchievementImpl
{
	public bool Load(string id, out bool isAchieved, out string name, out string description)
	{
		isAchieved = false;
		name = string.Empty;
		description = string.Empty;
		Debug.Log("StubAchievementImpl::Load " + id);
		return true;
	}

	public bool Unlock(string id)
	{
		Debug.Log("StubAchievementImpl::Unlock " + id);
		return true;
	}
}
