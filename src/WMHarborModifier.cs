/*
 * Serializable harbor save state, produced by GetMofirier and consumed by ApplyModifier.
 */
using System;
using System.Collections.Generic;
[Serializable]
public class WMHarborModifier
{
	public string name;
	public List<WMShipModifier> shipModifierList;
	public float nextSpawnTime;
}
