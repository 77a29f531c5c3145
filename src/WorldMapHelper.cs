/*
 * Helpers for routes on the world map graph. GetRoute runs the shared pathfinder over pooled
 * walkable wrappers of the start and destination nodes. It turns the resulting node sequence into
 * the ways joining consecutive nodes. It then flattens those ways into one list of node ids,
 * together with the summed length. GetNodeName looks up the town name for a node id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class WorldMapHelper
{
    private static NodesPathfinder _pathFinder;

    /// <summary>
    /// Created on first use, and the walkable node pool is initialised with 200 at the same moment,
    /// so the pool is ready before any Retain in GetRoute.
    /// </summary>
    private static NodesPathfinder PathFinder
    {
        get
        {
            if (_pathFinder == null)
            {
                _pathFinder = new NodesPathfinder();

                WalkableNodesPool.Init(200);
            }

            return _pathFinder;
        }
    }

    public static Route GetRoute(WorldMapNode currentNode, WorldMapNode destinationNode, EGraphKind graphKind = EGraphKind.Bidriectional)
    {
        Route route = null;
        NodesPathfinder pathFinder = PathFinder;
        if (pathFinder != null)
        {
            // The destination wrapper is retained first because it is passed into the Retain call
            // for the start node.
            var serviceWalkableNode = WalkableNodesPool.Retain(destinationNode, 0, null, true);
            serviceWalkableNode.GraphKind = graphKind;
            var checkingWalkableNode = WalkableNodesPool.Retain(currentNode, 0, serviceWalkableNode, false);
            checkingWalkableNode.GraphKind = graphKind;
            IWalkable[] walkableRoute = pathFinder.EstimatePath(checkingWalkableNode, serviceWalkableNode, 0, true, true);
            // EstimatePath returns null when no path is found, and GetRoute then returns null as
            // well.
            if (walkableRoute != null)
            {
                var routeWays = WorldMapHelper.ConvertToRoute(walkableRoute, WorldMap.WayMapMatrix);
                route = new Route(currentNode.Id, destinationNode.Id, WorldMapHelper.ConvertToNodeList(routeWays));
                float distance = 0;
                // The route's distance is the sum of the lengths of the ways it uses.
                foreach (var way in routeWays)
                {
                    distance += way.length;
                }
                route.distance = distance;
            }

        }
        return route;
    }

    public static List<WorldMapWay> ConvertToRoute(IWalkable[] nodes, WorldMapWayMatrix wayMatrix)
    {
        List<WorldMapWay> result = new List<WorldMapWay>();
        // Pairs each node with the next one, so n nodes give at most n-1 ways. Pairs with no way
        // in the matrix are dropped.
        for (int i = 0; i < nodes.Length - 1; i++)
        {
            int nodeId = nodes[i].Id;
            int nextNodeId = nodes[i + 1].Id;
            WorldMapWay way = wayMatrix.Get(nodeId, nextNodeId);
            if (way != null)
            {
                // isReverse is true when the way's node list starts at the node being left; for
                // example, way [4,7,9] walked from 4 to 9.
                way.isReverse = (way.nodeIdList[0] == nodeId);
                result.Add(way);
            }
        }
        return result;
    }

    public static List<int> ConvertToNodeList(List<WorldMapWay> route)
    {
        var result = new List<int>();

        if (route.Count > 0)
        {
            for (int a = 0; a < route.Count; a++)
            {
                var nodeList = new List<int>(route[a].nodeIdList);

                // Ways not flagged isReverse are reversed, so each way's ids come out in travel
                // order; [4,7,9] walked from 9 becomes [9,7,4].
                if (!route[a].isReverse)
                {
                    nodeList.Reverse();
                }

                for (int i = 0; i < nodeList.Count; i++)
                {
                    // Consecutive ways share their joining node, so an id equal to the last one
                    // added is skipped; [1,2,3] followed by [3,5] gives [1,2,3,5].
                    if (result.Count == 0 || nodeList[i] != result[result.Count - 1])
                    {
                        result.Add(nodeList[i]);
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the name from the first context with that id and a town context. Returns an empty
    /// string when none matches, which includes nodes without a town context.
    /// </summary>
    public static string GetNodeName(int nodeId, List<WorldMapNodeContext> contextList)
    {
        for (int a = 0; a < contextList.Count; a++)
        {
            if (nodeId == contextList[a].id && contextList[a].townContext != null)
            {
                return contextList[a].townContext.name;
            }
        }

        return String.Empty;
    }
}
