/*
 * Serializable data that a TacticalPointsLibraryHolder stores on a prefab, where the uris and
 * per-kind index tables are read by TacticalPointsLibrary.
 */
using System;
using UnityEngine;

[Serializable]
public class TacticalPointsLibraryContext
{
	public void AddTacticalPoint()
	{
	}

	public void GetRandomTacticalPointOfType()
	{
	}

	public GameObject[] tacticalPoints;

	public string[] uris;

	[NonSerialized]
	public ETacticalPointKind[] kinds;

	[NonSerialized]
	public int[] difficulties;

	public TacticalPointKindIndices[] indices;
}
