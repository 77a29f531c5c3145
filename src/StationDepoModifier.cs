/*
 * Serializable snapshot of a depot: both carriage lists and the date StationDepo stores as its
 * next update. The copy constructor builds a new CarriageDataContainer for every entry of both
 * lists, so the copy shares none with the source. It needs both source lists to be non-null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class StationDepoModifier
{
	public StationDepoModifier ()
	{
	}

	public StationDepoModifier (StationDepoModifier old)
	{
		this.lastUpdateDate = old.lastUpdateDate;
		this.playerCarriageDataList = new List<CarriageDataContainer> ();
		foreach (CarriageDataContainer data in old.playerCarriageDataList) {
			this.playerCarriageDataList.Add (new CarriageDataContainer (data));
		}
		this.marketCarriageDataList = new List<CarriageDataContainer> ();
		foreach (CarriageDataContainer data2 in old.marketCarriageDataList) {
			this.marketCarriageDataList.Add (new CarriageDataContainer (data2));
		}
	}

	public List<CarriageDataContainer> playerCarriageDataList;

	public List<CarriageDataContainer> marketCarriageDataList;

	public DateTime lastUpdateDate;
}
