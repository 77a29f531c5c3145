/*
 * Editor-time precomputation over a waypoint graph. For each node carrying an available tactical
 * point, it runs the pathfinder between every node and that point and ORs the graph kind bits into
 * a per-node accessibility array. For each waypoint node, it stores the path to every available
 * tactical point and that path's length. Pathfinding uses walkable nodes pooled under OwnerId; the
 * Parse methods free that pool at the end, while the single-node Fill methods leave it to their
 * caller.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TacticalPointEditorHelpers
{
    /// <summary>
    /// Pool owner key that every Retain and the final Free share.
    /// </summary>
    public const int OwnerId = 10;
    public static void ParseAndFillAccessibleWaypointsForTacticalPoints(List<WaypointNode> nodes, NodesPathfinder pathfinder)
    {
        for (int i = 0, n = nodes.Count; i < n; i++)
        {
            WaypointNode node = nodes[i];
            WaypointEditorTacticalPoint tacticalPoint = node.tacticalPointEditorContext;
            if (IsTacticalPointAvailable(tacticalPoint))
            {
                // Forward runs first without the update flag and so starts a fresh array. Backward
                // and Bidirectional pass true and OR their bits into that same array.
                FillAccessibleWaypointsForTacticalPoint(node, nodes, pathfinder, EGraphKind.Forward);
                FillAccessibleWaypointsForTacticalPoint(node, nodes, pathfinder, EGraphKind.Backward, true);
                FillAccessibleWaypointsForTacticalPoint(node, nodes, pathfinder, EGraphKind.Bidriectional, true);
            }
        }

        WalkableNodesPool.Free(OwnerId);
    }

    public static void ParseAndFillAccessibleWaypointsForTacticalPointsInternalByGraphKind(List<WaypointNode> nodes, NodesPathfinder pathfinder, EGraphKind graphKind,
                                                                                           bool updateOldAccessbilityData = false)
    {
        for (int i = 0, n = nodes.Count; i < n; i++)
        {
            WaypointNode node = nodes[i];
            WaypointEditorTacticalPoint tacticalPoint = node.tacticalPointEditorContext;
            if (IsTacticalPointAvailable(tacticalPoint))
            {
                FillAccessibleWaypointsForTacticalPoint(node, nodes, pathfinder, graphKind, updateOldAccessbilityData);
            }
        }

        WalkableNodesPool.Free(OwnerId);
    }

    /// <summary>
    /// accessibility is indexed by each path node's Id, so ids must be below nodes.Count. If
    /// graphKind's value is 2 and node 5 lies on a path, accessibility[5] gains bit 2.
    /// </summary>
    public static void FillAccessibleWaypointsForTacticalPoint(WaypointNode tacticalPointNode, List<WaypointNode> nodes, NodesPathfinder pathfinder, EGraphKind graphKind,
                                                              bool updateOldAccessbilityData = false)
    {
        int count = nodes.Count;

        if (count > 0)
        {
            WaypointEditorTacticalPoint tp = tacticalPointNode.tacticalPointEditorContext;

            // Without the update flag, or with no array yet, a new zeroed array replaces any
            // earlier data.
            int[] accessibility = updateOldAccessbilityData && tp.accessibility != null
                ? tp.accessibility
                : (tp.accessibility = new int[count]);

            int graphKindBits = (int)graphKind;

            for (int i = 0; i < count; i++)
            {
                // Both walkable nodes are retained afresh on every pass and are released only by
                // Free(OwnerId).
                WalkableNode tacticalPointWpWalkableNode = WalkableNodesPool.Retain(tacticalPointNode, OwnerId, null, true);
                tacticalPointWpWalkableNode.GraphKind = graphKind;
                WalkableNode destinationWpWalkableNode = WalkableNodesPool.Retain(nodes[i], OwnerId, tacticalPointWpWalkableNode);
                destinationWpWalkableNode.GraphKind = graphKind;

                IWalkable[] path = pathfinder.EstimatePath(destinationWpWalkableNode, tacticalPointWpWalkableNode, OwnerId, true, true);

                // When there is no path, nothing is marked for that destination.
                if (path != null)
                {
                    for (int step = 0, l = path.Length; step < l; step++)
                    {
                        IWalkable node = path[step];
                        int id = node.Id;

                        accessibility[id] = accessibility[id]| graphKindBits;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Available points get ids 0, 1, 2 in list order, and that id is their index in
    /// tacticalPointsAccessibility. Non-null but unavailable contexts get -1. An unreachable point
    /// is stored with a null path and distance float.MaxValue.
    /// </summary>
    public static void FillAccessibleTacticalPointsForWaypointNode(WaypointNode node, List<WaypointNode> nodes, NodesPathfinder pathfinder)
    {
        var tpAccessibility = new List<WaypointNode.TacticalPointAccessibilityData>();
        float distance;
        int id = 0;
        for (int i = 0, n = nodes.Count; i < n; i++)
        {
            WaypointNode tpNode = nodes[i];
            if (IsTacticalPointAvailable(tpNode.tacticalPointEditorContext))
            {
                tpNode.tacticalPointEditorContext.id = id++;
                WalkableNode questgiverWpWalkableNode = WalkableNodesPool.Retain(node, OwnerId, null, true);
                WalkableNode tpWpWalkableNode = WalkableNodesPool.Retain(tpNode, OwnerId, questgiverWpWalkableNode);
                IWalkable[] path = pathfinder.EstimatePath(tpWpWalkableNode, questgiverWpWalkableNode, OwnerId, true, true);

                int[] shortPath = null;
                if (path != null)
                {
                    shortPath = MakeReverseIdsArrayCalculateDistance(path, out distance);
                }
                else
                {
                    distance = float.MaxValue;
                }

                tpAccessibility.Add(new WaypointNode.TacticalPointAccessibilityData
                {
                    tacticalPointPath = shortPath,
                    tacticalPointDistance = distance,
                });
            }
            else if (tpNode.tacticalPointEditorContext != null)
            {
                tpNode.tacticalPointEditorContext.id = -1;
            }
        }

        node.tacticalPointsAccessibility = tpAccessibility.ToArray();
    }

    /// <summary>
    /// Reverses the path ids and sums the segment lengths. Path ids [7,3,9] give [9,3,7] and a
    /// distance of |p9-p3| + |p3-p7|. An empty path gives null and 0.
    /// </summary>
    private static int[] MakeReverseIdsArrayCalculateDistance(IWalkable[] path, out float distance)
    {
        distance = 0;
        int n = path.Length;
        int[] shortPath = null;
        if (n > 0)
        {
            shortPath = new int[n];
            for (int j = n - 1; j >= 0; j--)
            {
                IWalkable node = path[j];
                if (j > 0)
                {
                    distance += (node.GetWorldPosition() - path[j - 1].GetWorldPosition()).magnitude;
                }
                shortPath[n - j - 1] = node.Id;
            }
        }
        return shortPath;
    }

    public static void ParseAndFillAccessibleTacticalPointsForWaypointNodes(List<WaypointNode> nodes, NodesPathfinder pathfinder)
    {
        for (int i = 0, n = nodes.Count; i < n; i++)
        {
            FillAccessibleTacticalPointsForWaypointNode(nodes[i], nodes, pathfinder);

        }

        // The pool is freed once, after every node has been processed.
        WalkableNodesPool.Free(OwnerId);
    }

    /// <summary>
    /// A null tp is not available; a point counts if any one of its sources is set.
    /// </summary>
    public static bool IsTacticalPointAvailable(WaypointEditorTacticalPoint tp)
    {
        return tp != null && (!string.IsNullOrEmpty(tp.tacticalPointUri) || tp.isGenerated || tp.isTrainExit || tp.obj != null);
    }
}
