/*
 * Holds one Influence, a tax rate and an effective rate, for each station company type, and saves
 * and loads them as a list. Load maps list position i to enum value i, so the list order has to
 * follow the enum. GetInitData makes one default entry per enum name to fit that rule.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CompanyManager
{
	[Serializable]
	public class Influence
	{
		public float taxRate;

		public float effectiveRate;

		public Influence()
		{
		}

		public Influence(Influence other)
		{
			taxRate = other.taxRate;
			effectiveRate = other.effectiveRate;
		}

		public Influence(float taxRate, float effectiveRate)
		{
			this.taxRate = taxRate;
			this.effectiveRate = effectiveRate;
		}
	}

	public class Data
	{
		public List<Influence> influenceList;
	}

	public Dictionary<EStationCompanyType, Influence> influenceMap;

	public static Data GetInitData()
	{
		Data data = new Data();
		data.influenceList = new List<Influence>();
		for (int i = 0; i < Enum.GetNames(typeof(EStationCompanyType)).Length; i++)
		{
			data.influenceList.Add(new Influence());
		}
		return data;
	}

	public Influence GetInfluence(EStationCompanyType type)
	{
		if (influenceMap.ContainsKey(type))
		{
			return influenceMap[type];
		}
		// An unknown type logs a warning and gets a fresh default Influence, which is not stored
		// in the map.
		Debug.LogWarning("Can't find company influence with type: " + type);
		return new Influence();
	}

	public Data GetSaveData()
	{
		Data data = new Data();
		data.influenceList = new List<Influence>();
		foreach (KeyValuePair<EStationCompanyType, Influence> influence in influenceMap)
		{
			data.influenceList.Add(influence.Value);
		}
		return data;
	}

	public void Load(Data data)
	{
		influenceMap = new Dictionary<EStationCompanyType, Influence>();
		int i = 0;
		// A null data or a null list throws here.
		for (int count = data.influenceList.Count; i < count; i++)
		{
			// Entries past the enum's defined values are still stored under the cast integer.
			influenceMap.Add((EStationCompanyType)i, data.influenceList[i]);
		}
	}
}
