using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Read-only view over a prefab's tactical point URIs, grouped per kind through _indices, and it
/// remembers the last random pick for each kind.
/// </summary>
public class TacticalPointsLibrary : ITacticalPointsProvider
{
	public TacticalPointsLibrary(string path)
	{
		// The prefab must carry a TacticalPointsLibraryHolder, or line 14 throws; there is no null
		// check.
		GameObject prefab = Preloader.LoadPrefab(path, string.Empty, true);
		TacticalPointsLibraryContext libraryContext = prefab.GetComponent<TacticalPointsLibraryHolder>().libraryContext;
		_uris = libraryContext.uris;
		_indices = libraryContext.indices;
		// One slot per kind index, set to -1, which means nothing has been picked yet for that
		// kind.
		_lastGeneratedIndexByKind = new int[_indices.Length];
		ArrayHelper.Fill<int>(_lastGeneratedIndexByKind, -1, 0);
	}

	static TacticalPointsLibrary()
	{
		// Every difficulty level in EGameLevel gets a (first, last) pair in the arrays built by
		// InsertIndicesForTacticalPoint.
		_difficultiesNames = Enum.GetNames(typeof(EGameLevel));
		_difficultiesNamesCount = _difficultiesNames.Length;
	}

	public int Count
	{
		get
		{
			return this._uris.Length;
		}
	}

	public string[] GetURIs()
	{
		return this._uris;
	}

	/// <summary>
	/// Kinds are single-bit flags, so log2 gives the slot: kind 1 maps to 0, 2 to 1, 8 to 3. A
	/// value that is not a power of two truncates into the slot of its lowest set bit.
	/// </summary>
	private static int GetIndex(ETacticalPointKind kind)
	{
		return (int)Mathf.Log((float)kind, 2f);
	}

	private static int[] GetInnerIndices(TacticalPointKindIndices[] indices, ETacticalPointKind kind)
	{
		TacticalPointKindIndices tacticalPointKindIndices = indices[TacticalPointsLibrary.GetIndex(kind)];
		int[] result;
		// A kind with no entry, or an entry with no index list, gives null. Callers treat that as
		// having no points.
		if (tacticalPointKindIndices == null || (result = tacticalPointKindIndices.indices) == null)
		{
			return null;
		}
		return result;
	}

	private static int[] GetDifficultiesIndices(TacticalPointKindIndices[] indices, ETacticalPointKind kind, out int[] difficultiesAdjacency)
	{
		TacticalPointKindIndices tacticalPointKindIndices = indices[TacticalPointsLibrary.GetIndex(kind)];
		difficultiesAdjacency = null;
		if (tacticalPointKindIndices == null)
		{
			return null;
		}
		difficultiesAdjacency = tacticalPointKindIndices.difficultiesAdjacency;
		return tacticalPointKindIndices.difficultiesIndices;
	}

	public int[] GetIndicesOfKind(ETacticalPointKind kind)
	{
		return TacticalPointsLibrary.GetInnerIndices(this._indices, kind);
	}

	public int[] GetDifficultiesIndicesOfKind(ETacticalPointKind kind)
	{
		int[] result;
		return TacticalPointsLibrary.GetDifficultiesIndices(this._indices, kind, out result);
	}

	/// <summary>
	/// Returns null when the kind has no points.
	/// </summary>
	public string GetRandomTpUriOfKind(ETacticalPointKind kind)
	{
		int[] innerIndices = TacticalPointsLibrary.GetInnerIndices(this._indices, kind);
		if (innerIndices == null || innerIndices.Length <= 0)
		{
			return null;
		}
		int num = innerIndices.Length;
		// The upper bound is num - 1, so the last slot can only be reached through the increment
		// at line 97, which depends on Range's own bounds rule.
		int num2 = GameRandom.random.Range(0, num - 1);
		int index = TacticalPointsLibrary.GetIndex(kind);
		// This avoids repeating the previous pick by moving one step, downward at the end of the
		// list. With only one point, a repeat is allowed.
		if (num2 == this._lastGeneratedIndexByKind[index] && num > 1)
		{
			if (num2 == num - 1)
			{
				num2--;
			}
			else
			{
				num2++;
			}
		}
		// The stored value is a position inside this kind's list, not a global URI index.
		this._lastGeneratedIndexByKind[index] = num2;
		return this._uris[innerIndices[num2]];
	}

	public int GetIndexByUri(string uri)
	{
		return Array.IndexOf<string>(this._uris, uri);
	}

	public string GetTpUri(int index)
	{
		return this._uris[index];
	}

	public int GetTpGlobalIndexOfKind(ETacticalPointKind kind, int innerIndex)
	{
		int[] innerIndices = TacticalPointsLibrary.GetInnerIndices(this._indices, kind);
		// Only the upper bound is checked, so a negative innerIndex still throws.
		if (innerIndices == null || innerIndices.Length <= innerIndex)
		{
			return -1;
		}
		return innerIndices[innerIndex];
	}

	public string GetTpUriOfKindAt(ETacticalPointKind kind, int index)
	{
		int[] innerIndices = TacticalPointsLibrary.GetInnerIndices(this._indices, kind);
		if (innerIndices == null || innerIndices.Length <= index)
		{
			return null;
		}
		return this._uris[innerIndices[index]];
	}

	public int GetTpCountByKind(ETacticalPointKind kind)
	{
		TacticalPointKindIndices tacticalPointKindIndices = this._indices[(int)Mathf.Log((float)kind, 2f)];
		int[] result;
		if (tacticalPointKindIndices == null || (result = tacticalPointKindIndices.indices) == null)
		{
			return 0;
		}
		return result.Length;
	}

	public bool IsUriPresent(string uri)
	{
		return this._uris != null && Array.IndexOf<string>(this._uris, uri) >= 0;
	}

	/// <summary>
	/// Builds the per-kind lists at authoring time. Each global index is added only once per kind.
	/// </summary>
	public static void InsertIndicesForTacticalPoint(TacticalPoint tp, int index, List<int>[] indicesToAdd, int[][] difficultIndicesToAdd = null)
	{
		int kindIndex = tp.KindIndex;
		List<int> list;
		List<int> list2 = list = indicesToAdd[tp.KindIndex];
		if (list == null)
		{
			list2 = (indicesToAdd[kindIndex] = new List<int>());
		}
		List<int> list3 = list2;
		if (!list3.Contains(index))
		{
			list3.Add(index);
		}
		if (difficultIndicesToAdd != null)
		{
			int[] array = difficultIndicesToAdd[kindIndex];
			if (array == null)
			{
				// Two ints per difficulty hold the lowest and highest global index seen. Both
				// start at -1, meaning empty.
				array = (difficultIndicesToAdd[kindIndex] = new int[TacticalPointsLibrary._difficultiesNamesCount * 2]);
				ArrayHelper.Fill<int>(array, -1, 0);
			}
			int difficulty = tp.Difficulty;
			int num = array[difficulty * 2];
			int num2 = array[difficulty * 2 + 1];
			// num < 0 means the slot is still empty, so the first index fills both ends. Adding 7,
			// then 3, gives (3, 7).
			if (index < num || num < 0)
			{
				array[difficulty * 2] = index;
			}
			if (index > num2 || num2 < 0)
			{
				array[difficulty * 2 + 1] = index;
			}
		}
	}

	/// <summary>
	/// Picks at random across the difficulty chain that starts at fromLevel, using the same
	/// no-repeat rule as the overload without levels.
	/// </summary>
	public string GetRandomTpUriOfKind(ETacticalPointKind kind, int fromLevel, int toLevel)
	{
		int[] array;
		int[] array2;
		// Here the names are swapped: array holds the difficulty indices and array2 holds the
		// adjacency.
		int tpCountByKind = this.GetTpCountByKind(kind, fromLevel, toLevel, out array, out array2);
		if (tpCountByKind <= 0)
		{
			return null;
		}
		int index = TacticalPointsLibrary.GetIndex(kind);
		// The last-pick slot is shared with the overload without levels, even though positions
		// here count along the difficulty chain.
		int num = GameRandom.random.Range(0, tpCountByKind - 1);
		if (num == this._lastGeneratedIndexByKind[index] && tpCountByKind > 1)
		{
			if (num == tpCountByKind - 1)
			{
				num--;
			}
			else
			{
				num++;
			}
		}
		this._lastGeneratedIndexByKind[index] = num;
		int num2 = fromLevel;
		int num3 = 0;
		int num4 = 0;
		int num5 = num2 * 2;
		// This walks the chain in steps of two. adjacency[i] is the next pair's start (negative
		// ends it) and adjacency[i+1] is that level's count. It maps num to an offset inside the
		// level whose running total goes past num.
		while (num5 >= 0)
		{
			num3 += array2[num5 + 1];
			if (num3 > num)
			{
				int num6 = num - num4;
				// This assumes each level's points are contiguous, starting at
				// difficultiesIndices[num5].
				return this._uris[array[num5] + num6];
			}
			num5 = array2[num5];
			num4 = num3;
		}
		return null;
	}

	public int GetTpCountByKind(ETacticalPointKind kind, int fromLevel, int toLevel)
	{
		int[] array;
		int[] array2;
		return this.GetTpCountByKind(kind, fromLevel, toLevel, out array, out array2);
	}

	public void GetDifficultiesAndAdjacencyIndices(ETacticalPointKind kind, out int[] difficultiesIndices, out int[] difficultiesAdjacency)
	{
		difficultiesIndices = TacticalPointsLibrary.GetDifficultiesIndices(this._indices, kind, out difficultiesAdjacency);
	}

	public int GetTpCountByKind(ETacticalPointKind kind, int fromLevel, int toLevel, out int[] difficultiesIndices, out int[] difficultiesAdjacency)
	{
		difficultiesIndices = TacticalPointsLibrary.GetDifficultiesIndices(this._indices, kind, out difficultiesAdjacency);
		if (difficultiesIndices == null)
		{
			return 0;
		}
		int num = fromLevel * 2;
		int num2 = toLevel * 2;
		int num3 = 0;
		// Starts at fromLevel and follows the adjacency links until the link turns negative or
		// passes toLevel. The counts are added up along the way. Levels with no link are skipped.
		for (int i = num; i >= 0; i = difficultiesAdjacency[i])
		{
			if (i > num2)
			{
				break;
			}
			num3 += difficultiesAdjacency[i + 1];
		}
		return num3;
	}

	private readonly string[] _uris;

	private readonly TacticalPointKindIndices[] _indices;

	private readonly int[] _lastGeneratedIndexByKind;

	private static readonly string[] _difficultiesNames;

	private static readonly int _difficultiesNamesCount;
}
