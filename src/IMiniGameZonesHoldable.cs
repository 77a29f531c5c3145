/*
 * Gets and replaces the list of MiniGameZone entries an object holds.
 */
using UnityEngine;
using System.Collections.Generic;

public interface IMiniGameZonesHoldable
{
	List<MiniGameZone> GetZones();
	void SetZones(List<MiniGameZone> zones);
}
