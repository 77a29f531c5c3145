/*
 * Reads and unlocks achievements through Steamworks' SteamUserStats. Load fills the name and
 * description from the "name" and "desc" display attributes only when GetAchievement succeeds;
 * otherwise both become empty, an error is logged and false is returned.
 */
using Steamworks;
using UnityEngine;

public class SteamAchievementImpl : IAchievementImpl
{
	public bool Load(string id, out bool isAchieved, out string name, out string description)
	{
		bool achievement = SteamUserStats.GetAchievement(id, out isAchieved);
		if (achievement)
		{
			name = SteamUserStats.GetAchievementDisplayAttribute(id, "name");
			description = SteamUserStats.GetAchievementDisplayAttribute(id, "desc");
			return true;
		}
		name = string.Empty;
		description = string.Empty;
		Debug.LogError("SteamUserStats.GetAchievement failed for Achievement " + id);
		return false;
	}

	public bool Unlock(string id)
	{
		return SteamUserStats.SetAchievement(id);
	}
}
