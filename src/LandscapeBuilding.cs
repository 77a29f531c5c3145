/*
 * A component holding one serialized GameObject reference in Building, with no behaviour.
 */
using System;

using UnityEngine;

[Serializable]
public class LandscapeBuilding: MonoBehaviour
{
	public GameObject Building;
}
