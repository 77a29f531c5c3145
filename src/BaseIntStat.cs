/*
 * Integer stat with the same save-on-set flow as the float stat, plus a MaxValue that this class
 * only exposes. The cap is applied by StatsManager.IncrementStat, where 0 means no cap.
 */
using UnityEngine;

public class BaseIntStat : BaseStat
{
	protected int value;

	protected int maxValue;

	public int MaxValue => maxValue;

	public BaseIntStat(EStat id, int _maxValue = 0)
		: base(id)
	{
		kind = EStatKind.INT;
		maxValue = _maxValue;
	}

	public override void Load()
	{
		statImpl.Load(StringId, out value);
		OnStatLoad();
	}

	public override void GetValue(out int value)
	{
		value = this.value;
	}

	public override void SetValue(int value)
	{
		this.value = value;
		Save();
	}

	public override void Save()
	{
		SetChanged();
		statImpl.Save(StringId, value);
	}

	public override void Reset()
	{
		Debug.Log("Reseting... " + StringId);
		value = 0;
		ResetChanged();
	}
}
