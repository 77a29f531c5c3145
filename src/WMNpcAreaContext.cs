/*
 * Editor settings for one world-map NPC area that WMNpcArea.Init copies, plus dated aggressiveness
 * rates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class WMNpcAreaContext
{
	[HideInInspector]
	public int id;
	[HideInInspector]
	public string name;
	// From the vanilla
	[Range(0f, 5f)]
	public float rechargeTimeRate = 1f;
	[Range(0f, 5f)]
	public float rechargeTimeSpreadRate = 1f;
	public EGameContentFlags contentFlag = EGameContentFlags.Base;

	[HideInInspector]
	public Vector2 ellipseAxles = new Vector2(3.0f, 5.0f);
	[HideInInspector]
	public Vector3 position;
	[HideInInspector]
	public Quaternion rotation;

	[Obsolete, HideInInspector]
	public Reputation reputation;
	public List<OrganizationQuota> organizationQuotas;
	public DateTimeUnityEditorSpan rechargeTime;
	public DateTimeUnityEditorSpan rechargeTimeRnd;

	[Range(-3, 3)]
	public int offsetPlayerLevelForFight;

	public ENpcAreaLandscape landscapeType;

	public List<AggressiveRateDatePair> aggressiveRateList;
	
	/// <summary>
	/// Shallow copy, so the lists are shared with the original.
	/// </summary>
	public WMNpcAreaContext GetCopy()
	{
		WMNpcAreaContext ret = (WMNpcAreaContext) this.MemberwiseClone();

		return ret;
	}
}

/// <summary>
/// One dated rate; WMNpcArea uses the latest one whose date has passed.
/// </summary>
[Serializable]
public class AggressiveRateDatePair
{
	public DateTimeUnityEditor date;
	[Range(0, 1)]
	public float rate = DefaultRate;
	public const float DefaultRate = 0.5f;

	/// <summary>
	/// The comparison operators use only the date, which is what WMNpcArea sorts the list by.
	/// </summary>
	public static bool operator <(AggressiveRateDatePair c1, AggressiveRateDatePair c2)
	{
		return c1.date.SystemDateTime < c2.date.SystemDateTime;
	}

	public static bool operator >(AggressiveRateDatePair c1, AggressiveRateDatePair c2)
	{
		return c1.date.SystemDateTime > c2.date.SystemDateTime;
	}
}
