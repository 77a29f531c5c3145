/*
 * Builds one BaseIntStat for each EStat value and keeps a single change flag for the whole
 * manager, separate from each stat's own flag; SALManager polls this one. IncrementStat is the
 * capped write path; Load clears the flag and Reset sets it.
 */
using System;
using System.Collections.Generic;

public class StatsManager : IStatsManager
{
	public ICollection<BaseIntStat> Stats => _stats.Values;

	private bool _hasChange;

	private readonly Dictionary<EStat, BaseIntStat> _stats = new Dictionary<EStat, BaseIntStat>();

	public StatsManager()
	{
		List<EStat> allStats = new List<EStat>((EStat[])Enum.GetValues(typeof(EStat)));
		foreach (EStat stat in allStats)
		{
			int maxValue = 0;
			// These two stats are capped at 1,000,000; every other stat keeps 0, which
			// IncrementStat treats as no cap.
			if (stat == EStat.COVER_X_MILES)
			{
				maxValue = 1000000;
			}
			else if (stat == EStat.EARN_X_MONEY)
			{
				maxValue = 1000000;
			}
			BaseIntStat value = new BaseIntStat(stat, maxValue);
			_stats.Add(stat, value);
		}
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

	public void Reset()
	{
		foreach (KeyValuePair<EStat, BaseIntStat> stat in _stats)
		{
			stat.Value.Reset();
		}
		_hasChange = true;
	}

	public void Load()
	{
		foreach (KeyValuePair<EStat, BaseIntStat> stat in _stats)
		{
			stat.Value.Load();
		}
		_hasChange = false;
	}

	public void Destroy()
	{
		_stats.Clear();
	}

	public void IncrementStat(EStat stat, int delta = 1)
	{
		BaseIntStat baseIntStat = _stats[stat];
		baseIntStat.GetValue(out int value);
		int newValue = value + delta;
		// Example: a value of 999,995 plus a delta of 10 gives 1,000,005, which is clamped to
		// 1,000,000.
		if (baseIntStat.MaxValue != 0 && newValue > baseIntStat.MaxValue)
		{
			newValue = baseIntStat.MaxValue;
		}
		baseIntStat.SetValue(newValue);
		_hasChange = true;
	}
}
