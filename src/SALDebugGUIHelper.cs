/*
 * Draws an immediate-mode debug panel that drives the SALManager singleton. Buttons request, store
 * or reset everything, and two toggles list every achievement and stat with actions for each
 * entry. It runs on each OnGUI pass, so the Begin/End layout calls stay paired on every path,
 * including when both lists are hidden.
 */
using UnityEngine;

public class SALDebugGUIHelper
{
	private bool _showAchievements;

	private bool _showStats;

	private uint _appId;

	private ulong _userId;

	private string _userName;

	private Vector2 _scroll = Vector2.zero;

	private const float MaxButtonWidth = 200f;

	public void OnGUI()
	{
		GUILayout.BeginVertical();
		if (GUILayout.Button("Request", GUILayout.MaxWidth(MaxButtonWidth)))
		{
			// Returns what the implementation's Request returns; with the stub this also runs the
			// received callback before returning.
			bool requestSent = Singleton<SALManager>.instance.Request();
			Debug.Log("Is request sent: " + requestSent);
		}
		if (GUILayout.Button("Store", GUILayout.MaxWidth(MaxButtonWidth)))
		{
			bool storeSent = Singleton<SALManager>.instance.Store();
			Debug.Log("Is store sent: " + storeSent);
		}
		if (GUILayout.Button("Reset all", GUILayout.MaxWidth(MaxButtonWidth)))
		{
			// On success this invalidates the stats, so SALManager.Update requests them again on
			// its next frame.
			bool resetSent = Singleton<SALManager>.instance.DebugResetAll();
			Debug.Log("Is reset sent: " + resetSent);
		}
		if (GUILayout.Button("Show/Hide achievements", GUILayout.MaxWidth(MaxButtonWidth)))
		{
			_showAchievements = !_showAchievements;
		}
		if (GUILayout.Button("Show/Hide stats", GUILayout.MaxWidth(MaxButtonWidth)))
		{
			_showStats = !_showStats;
		}
		if (_showAchievements || _showStats)
		{
			_scroll = GUILayout.BeginScrollView(_scroll);
			if (_showAchievements)
			{
				AchievementsManager achievementsManager = Singleton<SALManager>.instance.GetAchievementsManager();
				foreach (BaseAchievement achievement in achievementsManager.Achievements)
				{
					GUILayout.BeginHorizontal();
					GUILayout.Label(string.Format("Achievemet {0} {1} {2} {3}", achievement.StringId, achievement.IsAchieved(), achievement.IsChanged(), achievement.GetType().Name));
					if (GUILayout.Button("Unlock", GUILayout.MaxWidth(MaxButtonWidth)))
					{
						// For a first unlock this marks the achievement achieved and changed
						// before it calls the implementation.
						bool unlockSent = achievement.Unlock();
						Debug.Log("Is unlock sent: " + unlockSent);
					}
					// The cast holds because SALManager.InnerInit always creates a
					// StubSALManagerImpl; the stub passes the id with zero progress values to
					// SALManager's achievement callback.
					if (GUILayout.Button("Unlock by callback", GUILayout.MaxWidth(MaxButtonWidth)))
					{
						((StubSALManagerImpl)Singleton<SALManager>.instance.GetImpl()).OnAchievementStored(achievement.StringId, 0u, 0u);
					}
					if (GUILayout.Button("Reset changed", GUILayout.MaxWidth(MaxButtonWidth)))
					{
						achievement.ResetChanged();
					}
					if (GUILayout.Button("Reset", GUILayout.MaxWidth(MaxButtonWidth)))
					{
						achievement.Reset();
					}
					GUILayout.EndHorizontal();
				}
			}
			if (_showStats)
			{
				StatsManager statsManager = Singleton<SALManager>.instance.GetStatsManager();
				foreach (BaseIntStat stat in statsManager.Stats)
				{
					GUILayout.BeginHorizontal();
					string valueText = string.Empty;
					// The kind decides which typed GetValue overload to call, since the other
					// overload throws NotImplementedException in BaseStat.
					if (stat.GetKind() == EStatKind.INT)
					{
						int intValue = -1;
						stat.GetValue(out intValue);
						valueText = intValue.ToString();
					}
					else
					{
						float floatValue = -1f;
						stat.GetValue(out floatValue);
						valueText = floatValue.ToString();
					}
					GUILayout.Label($"Stat {stat.StringId} {valueText} {stat.IsChanged()} {stat.GetType().Name}");
					// Reads the current value and writes it back plus one, and SetValue also saves
					// and marks the stat changed. This goes around StatsManager.IncrementStat, so
					// the MaxValue cap and the manager's own change flag are not applied.
					if (GUILayout.Button("Add value", GUILayout.MaxWidth(MaxButtonWidth)))
					{
						if (stat.GetKind() == EStatKind.INT)
						{
							int intValue = -1;
							stat.GetValue(out intValue);
							stat.SetValue(intValue + 1);
						}
						else
						{
							float floatValue = -1f;
							stat.GetValue(out floatValue);
							stat.SetValue(floatValue + 1f);
						}
					}
					if (GUILayout.Button("Set changed", GUILayout.MaxWidth(MaxButtonWidth)))
					{
						stat.SetChanged();
					}
					if (GUILayout.Button("Reset changed", GUILayout.MaxWidth(MaxButtonWidth)))
					{
						stat.ResetChanged();
					}
					if (GUILayout.Button("Reset", GUILayout.MaxWidth(MaxButtonWidth)))
					{
						stat.Reset();
					}
					GUILayout.EndHorizontal();
				}
			}
			GUILayout.EndScrollView();
		}
		GUILayout.EndVertical();
	}
}
