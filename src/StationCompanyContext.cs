/*
 * Holds the serializable configuration for station companies. It covers per-type context (name,
 * icons, daily money rate, product or service flag, agglomeration effects), single agglomeration
 * bonuses, and per-station-type counts. Cloning a context copies only name, type and icon. The
 * clone gets a new effect list holding the same effect objects.
 */
using System;
using UnityEngine;

[Serializable]
public class StationCompanyContext : ICloneable
{
	public string name;
	public EStationCompanyType type;
	public Sprite icon;
	public Sprite smallIcon;
	public float moneyIncrementRate;
	/// <summary>
	/// Read by IsProductCompany and IsServiceCompany.
	/// </summary>
	public bool producesGoods; //is product or service company
	public CompanyAgglomerationEffectFList agglomerationEffectList;

	public object Clone()
	{
		StationCompanyContext context = new StationCompanyContext();
		context.name = name;
		context.type = type;
		context.icon = icon;
		context.agglomerationEffectList = new CompanyAgglomerationEffectFList();
		foreach (var item in agglomerationEffectList)
		{
			context.agglomerationEffectList.Add(item);
		}
		return context;
	}
}

[Serializable]
public class CompanyAgglomerationEffect : ICloneable
{
	public EStationCompanyType type;
	/// <summary>
	/// Shown as a percentage in the agglomeration text; 0.15 appears as +15%.
	/// </summary>
	[Range(0f, 1f)]
	public float rate;

	public object Clone()
	{
		return MemberwiseClone();
	}
}

[Serializable]
public class StationCompanyCustomize : ICloneable
{
	public EStationType stationType;
	/// <summary>
	/// These defaults apply to GetDefault and to any fields left unset.
	/// </summary>
	public int productCompany = 2;
	public float incrementRate = 0.5f;
	public int serviceCompany = 2;

	public object Clone()
	{
		return MemberwiseClone();
	}

	public static StationCompanyCustomize GetDefault()
	{
		return new StationCompanyCustomize();
	}
}
