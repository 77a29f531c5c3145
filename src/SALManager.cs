/*
 * Singleton that owns the achievement, leaderboard and stat managers and a platform
 * implementation, which InnerInit always creates as the stub. Update calls Request until it
 * returns true. Once the received callback has loaded every manager and set _areStatsValid, each
 * Update advances the managers and calls Store when stats or achievements report a change, then
 * clears their change flags. Static helpers let game code update stats, achievements and scores,
 * and they do nothing when no instance exists.
 */
using UnityEngine;

public class SALManager : Singleton<SALManager>
{
	private ISALManagerImpl _salManagerImpl;

	private bool _storeStats;

	private bool _storeAchievements;

	private bool _areStatsValid;

	private bool _areStatsRequested;

	private AchievementsManager _achievements;

	private LeaderboardManager _leaderboards;

	private StatsManager _stats;

	private int _resetsCount;

	public AchievementsManager GetAchievementsManager()
	{
		return _achievements;
	}

	public LeaderboardManager GetLeaderboardManager()
	{
		return _leaderboards;
	}

	public StatsManager GetStatsManager()
	{
		return _stats;
	}

	public ISALManagerImpl GetImpl()
	{
		return _salManagerImpl;
	}

	public int GetResetsCount()
	{
		return _resetsCount;
	}

	protected override void InnerInit()
	{
		_salManagerImpl = new StubSALManagerImpl();
		// Callbacks are wired before any Request can happen. OnStatsReceived needs the managers
		// that the next line creates, and those exist before Update first calls Request.
		_salManagerImpl.SetCallbacks(OnStatsReceived, OnStatsStored, OnAchievementsReceived);
		InitStatsAchievements();
		_areStatsValid = false;
	}

	public void InitStatsAchievements()
	{
		StatsAchievementsCleanUp();
		_achievements = new AchievementsManager();
		_leaderboards = new LeaderboardManager();
		_stats = new StatsManager();
	}

	public void InitForUnitTests()
	{
	}

	public void Update(float dt)
	{
		// With the stub, Request runs OnStatsReceived before returning, so _areStatsValid is
		// already true at the check below in the same frame.
		if (!_areStatsRequested)
		{
			_areStatsRequested = _salManagerImpl.Request();
			Debug.Log("Is request send: " + _areStatsRequested);
		}
		if (_areStatsValid)
		{
			_stats.Update(dt);
			_achievements.Update(dt);
			_leaderboards.Update(dt);
			_storeStats = _stats.IsAnyChanged();
			_storeAchievements = _achievements.IsAnyChanged();
			if (_storeStats || _storeAchievements)
			{
				// The change flags below are cleared whatever Store returns.
				_salManagerImpl.Store();
				if (_storeStats)
				{
					_stats.ResetChanged();
					_storeStats = false;
				}
				if (_storeAchievements)
				{
					_achievements.ResetChanged();
					_storeAchievements = false;
				}
			}
		}
	}

	private void OnStatsReceived()
	{
		_achievements.Load();
		_stats.Load();
		_leaderboards.Load(null);
		_areStatsValid = true;
	}

	private void OnStatsStored()
	{
	}

	private void OnAchievementsReceived(string id, uint curProgress, uint maxProgress)
	{
		_achievements.OnAchievementsReceived(id, curProgress, maxProgress);
	}

	public bool Request()
	{
		return _salManagerImpl.Request();
	}

	public bool Store()
	{
		return _salManagerImpl.Store();
	}

	public void ReloadAll()
	{
		_achievements.Load();
		_stats.Load();
		_leaderboards.Load(null);
	}

	public bool DebugResetAll()
	{
		// Counted on every call, even when the implementation's Reset fails.
		_resetsCount++;
		bool isReset = _salManagerImpl.Reset();
		if (isReset)
		{
			// Dropping _areStatsValid stops Update from storing the values zeroed below. Clearing
			// _areStatsRequested makes Update request fresh data, and the Load that follows clears
			// the change flag that the stats manager's Reset sets.
			_areStatsValid = false;
			_achievements.DebugReset();
			_stats.Reset();
			_areStatsRequested = false;
		}
		return isReset;
	}

	private void StatsAchievementsCleanUp()
	{
		if (_achievements != null)
		{
			_achievements.Destroy();
			_achievements = null;
		}
		if (_leaderboards != null)
		{
			_leaderboards.Destroy();
			_leaderboards = null;
		}
		if (_stats != null)
		{
			_stats.Destroy();
			_stats = null;
		}
	}

	protected override void DestroyInstance()
	{
		StatsAchievementsCleanUp();
	}

	public static void OnNewScoreRecord(ScoreBoard scoreBoard)
	{
		if (!Game.statisticManager.HasCheat(ECheatType.Money | ECheatType.Teleport | ECheatType.Shares) && !(Singleton<SALManager>.instance == null))
		{
			// Score as a truncated percentage of the day mark: a score of 45 with a dayMark of 60
			// gives 75. Anything under 1 percent truncates to 0 and is not submitted.
			int scorePercent = (int)((double)scoreBoard.score / scoreBoard.dayMark * 100.0);
			if (scorePercent != 0)
			{
				Singleton<SALManager>.instance.GetLeaderboardManager().SubmitScore(scoreBoard.id, scorePercent);
			}
		}
	}

	public static void IncrementStat(EStat stat, int delta = 1)
	{
		if (!(Singleton<SALManager>.instance == null))
		{
			Singleton<SALManager>.instance.GetStatsManager().IncrementStat(stat, delta);
		}
	}

	public static void UnlockAchievement(EAchievement achievement)
	{
		if (!(Singleton<SALManager>.instance == null))
		{
			Singleton<SALManager>.instance.GetAchievementsManager().UnlockAchievement(achievement);
		}
	}
}
