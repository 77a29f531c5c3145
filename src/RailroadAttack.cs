/*
 * Serialized data only: an obstacle mass and timed spawn entries, each with a spawn point,
 * character and transport.
 */
using System;
using UnityEngine;

[Serializable]
public class RailroadAttack : MonoBehaviour
{
	[Serializable]
	public class ScenarioItem
	{
		public float TimeDelay;
		public GameObject SpawnPoint;
		public GameObject Character;
		public GameObject Tranport;
	}

	public float ObstacleMass;
	public ScenarioItem[] Gang;
}
