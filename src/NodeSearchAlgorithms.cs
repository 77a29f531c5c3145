/*
 * Provides node-choice functions that each compare the best node so far (previous) with a
 * candidate (pretender) and return the one to keep; GetAlgorithm looks one up by ENodeSearchKind
 * in a table filled by the static constructor. Every function returns the candidate when previous
 * is null or is the same node. NodeSearchClosest weighs path distances from the searcher's two
 * current waypoints, the train variants use the user train's squared distance, and the point
 * variants use squared distance to properties.point.
 */
using UnityEngine;

public static class NodeSearchAlgorithms
{
    public delegate WaypointNode NodeSearchAlgorithm(WaypointNode previous, WaypointNode pretender, NodeSearchProperties properties);

    /// <summary>
    /// Sized by ENodeSearchKind.Max, so any kind not assigned in the static constructor maps to
    /// null.
    /// </summary>
    private static readonly NodeSearchAlgorithm[] _algorithms = new NodeSearchAlgorithm[(int)ENodeSearchKind.Max];
    public static readonly int tacticalPointKindsCount;

    static NodeSearchAlgorithms()
    {
        _algorithms[(int)ENodeSearchKind.Closest] = NodeSearchClosest;
        _algorithms[(int)ENodeSearchKind.ClosestToTrain] = NodeSearchClosestToTrain;
        _algorithms[(int)ENodeSearchKind.ClosestToPoint] = NodeSearchClosestToPoint;
        _algorithms[(int)ENodeSearchKind.FurthestFromTrain] = NodeSearchFurthestFromTrain;
        _algorithms[(int)ENodeSearchKind.FurthestFromPoint] = NodeSearchFurthestFromPoint;

        tacticalPointKindsCount = System.Enum.GetValues(typeof(ETacticalPointKind)).Length - 1;
    }

    /// <summary>
    /// Keeps the candidate when ClosestPointCheck finds it nearer by path; otherwise previous is
    /// kept, including when no waypoint is known.
    /// </summary>
    public static WaypointNode NodeSearchClosest(WaypointNode previous, WaypointNode pretender, NodeSearchProperties properties)
    {
        Character searcher = properties.searcher;
        MiniGameData data = searcher.MiniGameData;

        if (previous == null || ReferenceEquals(previous, pretender) || ClosestPointCheck(pretender, previous, data))
        {
            return pretender;
        }

        return previous;
    }

    /// <summary>
    /// minDistance starts as the node's path distance to previous; only a strictly shorter distance
    /// picks pretender, so ties keep previous. The out value is the distance of whichever node
    /// wins.
    /// </summary>
    private static WaypointNode ClosestToNode(WaypointNode pretender, WaypointNode previous, WaypointNode node, out float minDistance)
    {
        minDistance = node.GetPathDistanceToTacticalPoint(previous.TacticalPointItemId);

        float distance = node.GetPathDistanceToTacticalPoint(pretender.TacticalPointItemId);
        if (distance < minDistance)
        {
            minDistance = distance;
            return pretender;
        }

        return previous;
    }

    private static bool ClosestPointCheck(WaypointNode pretender, WaypointNode previous, MiniGameData data)
    {
        // The searcher's closest and furthest waypoint ids, where -1 means none.
        int id1 = data.GetClosestNodeId();
        int id2 = data.GetFurthestNodeId();

        WaypointNode selectedNode1 = null;
        WaypointNode selectedNode2 = null;
        WaypointNode selectedNode = null;

        float minDistance1 = float.MaxValue;
        float minDistance2 = float.MaxValue;

        bool hasNode1 = (id1 != -1);
        // The second waypoint counts only when it is valid and differs from the first.
        bool hasNode2 = (id2 != -1 && id1 != id2);

        float distanceAdjust1 = 0f;
        float distanceAdjust2 = 0f;
        // Adds the part of the current segment between the searcher and each waypoint. With a
        // segment of 10 and part 0.3, where id1 is the previous node, node1 gets +3 and node2 gets
        // +7.
        if(hasNode1 && hasNode2)
        {
            float distanceToNext = data.DistanceBetweenNodes;
            float segmentPart = data.PassedSegmentPart;
            if(id1 == data.PreviousNodeId)
            {
                distanceAdjust1 = distanceToNext * segmentPart;
                distanceAdjust2 = distanceToNext * (1 - segmentPart);
            }
            else
            {
                distanceAdjust2 = distanceToNext * segmentPart;
                distanceAdjust1 = distanceToNext * (1 - segmentPart);
            }
        }

        if (hasNode1)
        {
            selectedNode1 = ClosestToNode(pretender, previous, data.MiniGameRequestable.GetWaypointNode(id1), out minDistance1);
        }

        if(hasNode2)
        {
            selectedNode2 = ClosestToNode(pretender, previous, data.MiniGameRequestable.GetWaypointNode(id2), out minDistance2);
        }

        // Ties go to node1's pick. With only node1, minDistance2 stays at float.MaxValue, so node1
        // wins; with neither, the result is null and the check fails.
        selectedNode = (minDistance1 + distanceAdjust1) > minDistance2 + distanceAdjust2 ? selectedNode2 : selectedNode1;

        return ReferenceEquals(selectedNode, pretender);
    }

    public static WaypointNode NodeSearchClosestToTrain(WaypointNode previous, WaypointNode pretender, NodeSearchProperties properties)
    {
        Train train = Train.userTrain;
        // A strict comparison, so equal distances keep previous; the same holds for the point and
        // furthest variants below.
        if (previous == null || ReferenceEquals(previous, pretender) || train.SqrDistanceTo(previous.GetWorldPosition()) > train.SqrDistanceTo(pretender.GetWorldPosition()))
        {
            return pretender;
        }

        return previous;
    }

    public static WaypointNode NodeSearchClosestToPoint(WaypointNode previous, WaypointNode pretender, NodeSearchProperties properties)
    {
        Vector3 point = properties.point;
        if (previous == null || ReferenceEquals(previous, pretender) || (point - previous.GetWorldPosition()).sqrMagnitude > (point - pretender.GetWorldPosition()).sqrMagnitude)
        {
            return pretender;
        }

        return previous;
    }

    public static WaypointNode NodeSearchFurthestFromTrain(WaypointNode previous, WaypointNode pretender, NodeSearchProperties properties)
    {
        Train train = Train.userTrain;
        if (previous == null || ReferenceEquals(previous, pretender) || train.SqrDistanceTo(previous.GetWorldPosition()) < train.SqrDistanceTo(pretender.GetWorldPosition()))
        {
            return pretender;
        }

        return previous;
    }

    public static WaypointNode NodeSearchFurthestFromPoint(WaypointNode previous, WaypointNode pretender, NodeSearchProperties properties)
    {
        Vector3 point = properties.point;
        if (previous == null || ReferenceEquals(previous, pretender) || (point - previous.GetWorldPosition()).sqrMagnitude < (point - pretender.GetWorldPosition()).sqrMagnitude)
        {
            return pretender;
        }

        return previous;
    }

    public static NodeSearchAlgorithm GetAlgorithm(ENodeSearchKind kind)
    {
        return _algorithms[(int)kind];
    }
}
