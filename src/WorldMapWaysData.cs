/*
 * Stores the world map's way cells as a list and looks them up by an unordered pair of node ids,
 * through a dictionary built lazily on first use. Reset drops the cached dictionary, so the next
 * lookup rebuilds it from cellListData.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class WorldMapWaysData
{
	public List<WayCellData> cellListData;

	[NonSerialized]
	[JsonIgnore]
	private Dictionary<int, WayCellData> _map;

	public WorldMapWaysData()
	{
		cellListData = new List<WayCellData>();
	}

	public WorldMapWaysData(WorldMapWaysData reference)
	{
		cellListData = new List<WayCellData>(reference.cellListData);
	}

	private Dictionary<int, WayCellData> Map
	{
		get
		{
			if (_map == null)
			{
				_map = new Dictionary<int, WayCellData>();
				foreach (var data in cellListData)
				{
					int key = Key(data.from, data.to);
					// Two cells with the same from and to pair, in either order, make Add throw.
					_map.Add(key, data);
				}
			}
			return _map;
		}
	}

	private const int RADIX = 100000;
	private int Key(int x, int y)
	{
		// Ordering the pair makes the key symmetric: Key(3, 7) and Key(7, 3) both give 300007, and
		// keys stay distinct only while the larger id is below 100000.
		if (x > y) MathHelper.Swap(ref x, ref y);
		return x * RADIX + y;
	}

	public static WorldMapWaysData GetInitData()
	{
		var prefab = (GameObject)Resources.Load("Database/System/WorldMap/WayCells", typeof (GameObject));
		if (prefab != null)
		{
			var holder = prefab.GetComponent<WorldMapWaysDataHolder>();
			return new WorldMapWaysData(holder.data);
		}
		Debug.LogError("Can't load WorldMapWaysData! Check prefab at path Database/System/WorldMap/WayCells");
		return null;
	}

	public WayCellData Get(int x, int y)
	{
		int key = Key(x, y);
		return Map.ContainsKey(key) ? Map[key] : null;
	}

	public bool HasLockedWay()
	{
		foreach (var pair in Map)
		{
			var wayCell = pair.Value;
			// Cells that cannot be used are skipped, and the first usable but locked cell gives
			// true.
			if (!wayCell.usage.CanBeUsed)
			{
				continue;
			}
			if (!wayCell.IsUnlocked)
			{
				return true;
			}
		}
		return false;
	}

	public void Reset()
	{
		_map = null;
	}
}
