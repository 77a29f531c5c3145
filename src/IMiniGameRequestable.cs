using UnityEngine;

public interface IMiniGameRequestable
{
    #region Tactical Points

    /// <summary>
    /// Find tactical point node instead of TacticalPoint model.
    /// So you will have direction and position to a models.
    /// </summary>
    WaypointNode FindTacticalPointNode(NodeSearchProperties properties, out TacticalPointSlot slot);

    /// <summary>
    /// With reserveIfSlotFree set, a free slot found by the search is also reserved.
    /// </summary>
    WaypointNode FindTacticalPointPathFillData(NodeSearchProperties properties, bool reserveIfSlotFree = true);

    /// <summary>
    /// Whether the searcher can reach the tactical point.
    /// </summary>
    bool IsAccessible(Character searcher, TacticalPoint tp);
    int GetTacticalPointsCount();
    /// <summary>
    /// Indexes run from 0 to the count returned above.
    /// </summary>
    WaypointNode GetTacticalPointNode(int i);

    /// <summary>
    /// Accessibility values for tactical point i.
    /// </summary>
    int[] GetTacticalPointAccesbilities(int i);

    /// <summary>
    /// Accessibility of one node from one tactical point.
    /// </summary>
    int GetTacticalPointAccesbilityForNode(int tacticalPointId, int nodeId);

    #endregion

    #region Waypoints

    int GetWaypointNodesCount();
    WaypointNode GetWaypointNode(int i);

    #endregion

    #region Railroad

    /// <summary>
    /// Takes nodePosition by ref, so the method can change the caller's value.
    /// </summary>
    Vector3 DirectionToRailroadByNodePosition(ref Vector3 nodePosition);
    #endregion
}
