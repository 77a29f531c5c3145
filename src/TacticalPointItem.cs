/*
 * Records one placed tactical point: the mini-game node id and URI it was made with, plus
 * accessibility, offset and angle copied from the node's editor data.
 */
using UnityEngine;

public class TacticalPointItem
{
    public EMiniGameZoneKind zoneKind;
    public WaypointNode node;
    public int nodeMiniGameId;
    public TacticalPoint point;
    public int[] accessbility;
    public string tacticalPointUri;
    public float angle;
    public Vector3 offset = Vector3.zero;

    public bool isTop;

    public TacticalPointItem()
    {
        LifetimeManager.SetValue(this, string.Empty);
    }

    /// <summary>
    /// Compares only the node id and URI, ignoring the other fields.
    /// </summary>
    public bool AreEqualUnitTest(TacticalPointItem other)
    {
        return other.nodeMiniGameId == nodeMiniGameId && other.tacticalPointUri == tacticalPointUri;
    }
}
