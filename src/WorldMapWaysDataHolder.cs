/*
 * Lets a scene object carry serialized ways data.
 */
using UnityEngine;
using System;

[Serializable]
public class WorldMapWaysDataHolder : MonoBehaviour
{
	public WorldMapWaysData data;
}
