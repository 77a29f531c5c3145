/*
 * Serializable harbor setup; WMHarbor copies its name, positions and ship cap.
 */
using System;
using UnityEngine;
[Serializable]
public class WMHarborContext
{
	public int maxShipsCount;
	public string name;
	public string townName;
	public Vector3 position;
	public Vector3 targetPosition;
}
