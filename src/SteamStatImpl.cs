/*
 * Reads and writes Steam stats by name. SetStat changes only Steam's local copy, which reaches the
 * server when StoreStats runs through SALManager's Store; a failed GetStat is logged.
 */
using Steamworks;
using UnityEngine;

public class SteamStatImpl : IStatImpl
{
	public void Save(string id, float value)
	{
		if (!SteamUserStats.SetStat(id, value))
		{
		}
	}

	public void Save(string id, int value)
	{
		if (!SteamUserStats.SetStat(id, value))
		{
		}
	}

	public void Load(string id, out float value)
	{
		if (!SteamUserStats.GetStat(id, out value))
		{
			Debug.LogError("SteamUserStats.GetStat failed for Stat " + id);
		}
	}

	public void Load(string id, out int value)
	{
		if (!SteamUserStats.GetStat(id, out value))
		{
			Debug.LogError("SteamUserStats.GetStat failed for Stat " + id);
		}
	}
}
