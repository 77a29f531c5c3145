/*
 * Lookup over tactical-point uris loaded from a prefab's TacticalPointsLibraryContext. Each kind
 * is a power-of-two flag whose log2 selects a slot in the per-kind index table, and each slot
 * lists global positions in the uri array. Slots can also hold a difficulty chain:
 * difficultiesAdjacency stores pairs of (next pair start, count) and difficultiesIndices stores
 * where each level's points start, which the level-ranged count and random methods walk. Both
 * random overloads share one last-pick entry per kind slot, which they use to avoid picking the
 * same value twice in a row. The static InsertIndicesForTacticalPoint builds per-kind index lists
 * and per-difficulty lowest and highest bounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TacticalPointsLibrary : ITacticalPointsProvider
{
	public TacticalPointsLibrary(string path)
	{
		// The uri and index arrays below are references into the loaded context, not copies.
		GameObject prefab = Preloader.LoadPrefab(path, string.Empty, true);
		TacticalPointsLibraryContext libraryContext = prefab.GetComponent<TacticalPointsLibraryHolder>().libraryContext;
		_uris = libraryContext.uris;
		_indices = libraryContext.indices;
		// This holds one last-pick entry per kind slot, filled with -1 to mark that no pick has
		// been made yet.
		_lastGeneratedIndexByKind = new int[_indices.Length];
		ArrayHelper.Fill<int>(_lastGeneratedIndexByKind, -1, 0);
	}

	static TacticalPointsLibrary()
	{
		// The number of EGameLevel names sets the size of each difficulty-bounds array, at two
		// ints per level.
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

	private static int GetIndex(ETacticalPointKind kind)
	{
		// A flag maps to its exponent: 1 gives 0, 2 gives 1, 8 gives 3. The int cast truncates, so
		// 3 would give 1.
		return (int)Mathf.Log((float)kind, 2f);
	}

	private static int[] GetInnerIndices(TacticalPointKindIndices[] indices, ETacticalPointKind kind)
	{
		TacticalPointKindIndices tacticalPointKindIndices = indices[TacticalPointsLibrary.GetIndex(kind)];
		int[] result;
		if (tacticalPointKindIndices == null || (result = tacticalPointKindIndices.indices) == null)
		{
			return null;
		}
		return result;
	}

	/// <summary>
	/// Both results are null when the kind's slot is empty. Otherwise they come straight from the
	/// slot and may still be null.
	/// </summary>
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
		int[] difficultiesAdjacency;
		return TacticalPointsLibrary.GetDifficultiesIndices(this._indices, kind, out difficultiesAdjacency);
	}

	public string GetRandomTpUriOfKind(ETacticalPointKind kind)
	{
		int[] innerIndices = TacticalPointsLibrary.GetInnerIndices(this._indices, kind);
		if (innerIndices == null || innerIndices.Length <= 0)
		{
			return null;
		}
		int count = innerIndices.Length;
		// The upper bound is count - 1, so the last slot can only be reached through the increment
		// at line 97, which depends on Range's own bounds rule.
		int pick = GameRandom.random.Range(0, count - 1);
		int index = TacticalPointsLibrary.GetIndex(kind);
		// When the pick repeats the last one and another option exists, it is moved one step: down
		// from the last slot, up otherwise. With count 4 and last pick 2, a pick of 2 becomes 3.
		if (pick == this._lastGeneratedIndexByKind[index] && count > 1)
		{
			if (pick == count - 1)
			{
				pick--;
			}
			else
			{
				pick++;
			}
		}
		// This stores a position within the kind's list. The level-ranged overload writes to the
		// same entry, but its value is a position within the level-range count.
		this._lastGeneratedIndexByKind[index] = pick;
		return this._uris[innerIndices[pick]];
	}

	public int GetIndexByUri(string uri)
	{
		// Returns -1 when the uri is absent.
		return Array.IndexOf<string>(this._uris, uri);
	}

	public string GetTpUri(int index)
	{
		return this._uris[index];
	}

	public int GetTpGlobalIndexOfKind(ETacticalPointKind kind, int innerIndex)
	{
		int[] innerIndices = TacticalPointsLibrary.GetInnerIndices(this._indices, kind);
		// Returns -1 when the kind has no list or innerIndex is past its end.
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
		// This uses the same log2 mapping as GetIndex and returns 0 for a kind with no list.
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
		// Returns false when no uri array is loaded.
		return this._uris != null && Array.IndexOf<string>(this._uris, uri) >= 0;
	}

	/// <summary>
	/// The kind's list is created on first use and each index is added once. When bounds are
	/// requested, each kind gets 2 * level-count ints, where [2d] is the lowest and [2d+1] the
	/// highest index seen at difficulty d.
	/// </summary>
	public static void InsertIndicesForTacticalPoint(TacticalPoint tp, int index, List<int>[] indicesToAdd, int[][] difficultIndicesToAdd = null)
	{
		int kindIndex = tp.KindIndex;
		List<int> kindIndices = indicesToAdd[tp.KindIndex];
		if (kindIndices == null)
		{
			kindIndices = (indicesToAdd[kindIndex] = new List<int>());
		}
		if (!kindIndices.Contains(index))
		{
			kindIndices.Add(index);
		}
		if (difficultIndicesToAdd != null)
		{
			int[] difficultyBounds = difficultIndicesToAdd[kindIndex];
			if (difficultyBounds == null)
			{
				difficultyBounds = (difficultIndicesToAdd[kindIndex] = new int[TacticalPointsLibrary._difficultiesNamesCount * 2]);
				ArrayHelper.Fill<int>(difficultyBounds, -1, 0);
			}
			int difficulty = tp.Difficulty;
			int lowest = difficultyBounds[difficulty * 2];
			int highest = difficultyBounds[difficulty * 2 + 1];
			// lowest < 0 means the slot is still empty, so the first index fills both ends. Adding 7,
			// then 3, gives (3, 7).
			if (index < lowest || lowest < 0)
			{
				difficultyBounds[difficulty * 2] = index;
			}
			if (index > highest || highest < 0)
			{
				difficultyBounds[difficulty * 2 + 1] = index;
			}
		}
	}

	public string GetRandomTpUriOfKind(ETacticalPointKind kind, int fromLevel, int toLevel)
	{
		int[] difficultiesIndices;
		int[] difficultiesAdjacency;
		int tpCountByKind = this.GetTpCountByKind(kind, fromLevel, toLevel, out difficultiesIndices, out difficultiesAdjacency);
		if (tpCountByKind <= 0)
		{
			return null;
		}
		int index = TacticalPointsLibrary.GetIndex(kind);
		int pick = GameRandom.random.Range(0, tpCountByKind - 1);
		// Repeat avoidance works the same way as in the unranged overload, but on a position
		// within the summed level counts.
		if (pick == this._lastGeneratedIndexByKind[index] && tpCountByKind > 1)
		{
			if (pick == tpCountByKind - 1)
			{
				pick--;
			}
			else
			{
				pick++;
			}
		}
		this._lastGeneratedIndexByKind[index] = pick;
		// As an example, take adjacency [2, 3, -1, 2] from level 0, where level 0 holds 3 points
		// and chains to pair 2, which holds 2. For pick 4, the running total 3 does not pass 4, so
		// the walk moves to pair 2 with levelStart 3. The total 5 passes 4, giving offset 1 from
		// difficultiesIndices[2].
		int runningCount = 0;
		int levelStartCount = 0;
		int pairIndex = fromLevel * 2;
		// This walks the chain in steps of two. adjacency[i] is the next pair's start (negative
		// ends it) and adjacency[i+1] is that level's count. It maps pick to an offset inside the
		// level whose running total goes past pick.
		while (pairIndex >= 0)
		{
			runningCount += difficultiesAdjacency[pairIndex + 1];
			if (runningCount > pick)
			{
				int offset = pick - levelStartCount;
				// This assumes each level's points are contiguous, starting at
				// difficultiesIndices[pairIndex].
				return this._uris[difficultiesIndices[pairIndex] + offset];
			}
			pairIndex = difficultiesAdjacency[pairIndex];
			levelStartCount = runningCount;
		}
		// This is reached only when the chain ends before the running total passes pick.
		return null;
	}

	public int GetTpCountByKind(ETacticalPointKind kind, int fromLevel, int toLevel)
	{
		int[] difficultiesIndices;
		int[] difficultiesAdjacency;
		return this.GetTpCountByKind(kind, fromLevel, toLevel, out difficultiesIndices, out difficultiesAdjacency);
	}

	public void GetDifficultiesAndAdjacencyIndices(ETacticalPointKind kind, out int[] difficultiesIndices, out int[] difficultiesAdjacency)
	{
		difficultiesIndices = TacticalPointsLibrary.GetDifficultiesIndices(this._indices, kind, out difficultiesAdjacency);
	}

	public int GetTpCountByKind(ETacticalPointKind kind, int fromLevel, int toLevel, out int[] difficultiesIndices, out int[] difficultiesAdjacency)
	{
		// When the slot has no difficulty data the count is 0.
		difficultiesIndices = TacticalPointsLibrary.GetDifficultiesIndices(this._indices, kind, out difficultiesAdjacency);
		if (difficultiesIndices == null)
		{
			return 0;
		}
		int fromPair = fromLevel * 2;
		int toPair = toLevel * 2;
		int count = 0;
		// The walk starts at pair fromLevel * 2, follows adjacency links until a negative link
		// ends it, and stops once the pair start passes toLevel * 2. With the example chain [2, 3,
		// -1, 2], a toLevel of 0 gives 3 and a toLevel of 1 gives 5.
		for (int i = fromPair; i >= 0; i = difficultiesAdjacency[i])
		{
			if (i > toPair)
			{
				break;
			}
			count += difficultiesAdjacency[i + 1];
		}
		return count;
	}

	private readonly string[] _uris;

	/// <summary>
	/// Each slot is indexed by log2 of the kind flag, and an empty slot can be null.
	/// </summary>
	private readonly TacticalPointKindIndices[] _indices;

	/// <summary>
	/// One entry per kind slot, shared by both GetRandomTpUriOfKind overloads.
	/// </summary>
	private readonly int[] _lastGeneratedIndexByKind;

	private static readonly string[] _difficultiesNames;

	private static readonly int _difficultiesNamesCount;
}
