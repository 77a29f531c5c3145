/*
 * Tracks carriage uids not yet seen in any depot market. The starting list comes from DepoHolder.
 * Load restores it from save data and turns a null data object or null list into an empty list.
 * GetSaveData returns a copy, and CheckIsAddedCarriageNewInGame consumes a uid when it matches,
 * reporting true once for it.
 */
using System.Collections.Generic;
using UnityEngine;

public class StationDepoManager
{
	public List<int> CarriageUniqueUidList
	{
		get;
		private set;
	}

	public static StationDepoManager.Data GetInitData ()
	{
		return new StationDepoManager.Data {
			uidList = DepoHolder.Instance.GetUniqueCarriageUriList ()
		};
	}

	public StationDepoManager.Data GetSaveData ()
	{
		return new StationDepoManager.Data {
			uidList = new List<int> (this.CarriageUniqueUidList)
		};
	}

	public void Load (SaveGameData saveData)
	{
		StationDepoManager.Data data = saveData.stationDepoManagerData ?? new StationDepoManager.Data ();
		if (data.uidList == null) {
			data.uidList = new List<int> ();
		}
		this.CarriageUniqueUidList = new List<int> (data.uidList);
	}

	public bool CheckIsAddedCarriageNewInGame (CarriageDepoData carriageDepoData)
	{
		int carriageUid = carriageDepoData.DataContainer.CarriageUid;
		if (this.CarriageUniqueUidList.Contains (carriageUid)) {
			// Remove takes out only the first occurrence, so a uid listed twice reports new twice.
			this.CarriageUniqueUidList.Remove (carriageUid);
			return true;
		}
		return false;
	}

	public class Data
	{
		public List<int> uidList;
	}
}
