/*
 * Keeps one BaseAchievement for every EAchievement value, built in the constructor, and tracks
 * whether any of them changed through the _hasChange flag. Unlocks, debug resets and achievements
 * reported from outside set the flag. Load and ResetChanged clear it, so callers can poll
 * IsAnyChanged and then acknowledge the change. After Destroy the dictionary is empty, so any
 * later unlock lookup throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AchievementsManager : IStatsManager
{
	private bool _hasChange;

	private readonly Dictionary<EAchievement, BaseAchievement> _achievements = new Dictionary<EAchievement, BaseAchievement>();

	public ICollection<BaseAchievement> Achievements => _achievements.Values;

	public AchievementsManager()
	{
		// Every enum value gets an entry here, so lookups by enum value cannot miss until Destroy
		// clears the dictionary.
		List<EAchievement> list = new List<EAchievement>((EAchievement[])Enum.GetValues(typeof(EAchievement)));
		foreach (EAchievement item in list)
		{
			_achievements.Add(item, new BaseAchievement(item));
		}
	}

	public void Load()
	{
		foreach (KeyValuePair<EAchievement, BaseAchievement> achievement in _achievements)
		{
			achievement.Value.Load();
		}
		// Loading restores saved state rather than changing it, so it must not mark anything as
		// changed.
		_hasChange = false;
	}

	public void Update(float dt)
	{
	}

	public bool IsAnyChanged()
	{
		return _hasChange;
	}

	public void ResetChanged()
	{
		_hasChange = false;
	}

	public void DebugReset()
	{
		foreach (KeyValuePair<EAchievement, BaseAchievement> achievement in _achievements)
		{
			achievement.Value.Reset();
		}
		_hasChange = true;
	}

	public void Destroy()
	{
		_achievements.Clear();
	}

	public void UnlockAchievement(EAchievement achievement)
	{
		// The indexer throws KeyNotFoundException once Destroy has emptied the dictionary.
		BaseAchievement baseAchievement = _achievements[achievement];
		baseAchievement.Unlock();
		// The flag is set even if the achievement was already unlocked.
		_hasChange = true;
	}

	/// <summary>
	/// Matches the reported id against each enum value's name and only marks an achievement
	/// achieved when it is not yet achieved and maxProgress is 0. A reported max progress of 5, for
	/// example, changes nothing.
	/// </summary>
	public void OnAchievementsReceived(string id, uint curProgress, uint maxProgress)
	{
		Debug.Log("AchievementsManager::OnAchievementsReceived " + id + " " + curProgress + " " + maxProgress);
		List<EAchievement> list = new List<EAchievement>((EAchievement[])Enum.GetValues(typeof(EAchievement)));
		foreach (EAchievement item in list)
		{
			if (item.ToString() != id)
			{
				continue;
			}
			BaseAchievement baseAchievement = _achievements[item];
			if (baseAchievement.StringId == id && !baseAchievement.IsAchieved() && maxProgress == 0)
			{
				baseAchievement.SetAchieved();
				_hasChange = true;
				// Enum names are unique, so the loop stops at the first match.
				break;
			}
		}
	}
}
