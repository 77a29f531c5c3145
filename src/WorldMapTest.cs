/*
 * NUnit tests for world map travel: way direction and stepping along node lists, way lookup by end
 * nodes in WorldMapWayMatrix, cubic Bezier evaluation of Spline, and WorldMapRoute construction
 * from save data and from Route. They also build routes over a small hand-made node graph and
 * advance along them. PrepareGraph fills the shared _worldMapNodeList field and returns the
 * matching matrix. RouteMatrixTest and RouteAdvancingTest then hand both to WorldMapRouteMatrix,
 * so PrepareGraph has to run before that constructor.
 */
using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;

/// <summary>
/// Класс для тестирования WorldMap
/// </summary>
[TestFixture]
public class WorldMapTest : BaseTest
{
    /// <summary>
    /// Cleared and refilled by PrepareGraph, so every test that calls it sees the same 15 nodes.
    /// </summary>
    private readonly List<WorldMapNodeContext> _worldMapNodeList = new List<WorldMapNodeContext>();

    #region Monobehaviours' methods

    [SetUp]
    public override void SetupTest()
    {
    }

    [TearDown]
    public override void FinalizeTest()
    {
    }


    #endregion

    #region Helpers and tests

    [Test]
    public void WorldMapWayTest()
    {
        var way = new WorldMapWay();
        var wayNodeList = new List<int>();

        // Nodes 5 through 20 go into both the way and a parallel list that serves as the expected
        // sequence.
        for (var node = 5; node <= 20; node++)
        {
            wayNodeList.Add(node);
            way.nodeIdList.Add(node);
        }

        var destinationStationId = 20;
        SetWay(way, destinationStationId);

        // Destination 20, the last node, is expected to set isReverse; destination 5, the first
        // node, is expected to clear it.
        Assert.IsTrue(way.isReverse);

        destinationStationId = 5;
        SetWay(way, destinationStationId);

        Assert.IsTrue(!way.isReverse);

        // Each pass advances once and expects the node at index+1, e.g. 7 after the first Advance.
        // The final pass (index 15) expects 20 and breaks, after which one more Advance must
        // return -1.
        for (var index = 1; index < wayNodeList.Count; index++)
        {
            way.Advance();

            if (index == wayNodeList.Count - 1)
            {
                Assert.IsTrue(way.CurrentNodeId == 20);
                break;
            }

            Assert.IsTrue(way.CurrentNodeId == wayNodeList[index + 1]);
        }

        var nextNodeId = way.Advance();
        Assert.IsTrue(nextNodeId == -1);
    }

    private void SetWay(WorldMapWay way, int destinationStationId)
    {
        // SetCurrentWay takes a list of ways, so the single way is wrapped in one.
        var list = new List<WorldMapWay>();
        list.Add(way);
        WorldMapWay.SetCurrentWay(list, destinationStationId);
    }

    /// <summary>
    /// Edges are listed once per pair. Node 1 branches to 2, 13 and 15 and node 4 to 3, 5 and 7,
    /// giving chains 1-2-3-4, 4-5-6, 4-7-8-9 and 6-10-11-12, plus spurs 1-13-14 and 1-15. The nodes
    /// created with true (1, 4, 6, 9, 12) sit at the chain ends.
    /// </summary>
    private WorldMapWayMatrix PrepareGraph()
    {
        _worldMapNodeList.Clear();

        var nodeContext = new WorldMapNodeContext(1, new Vector3(3, 0, 2), true);
        nodeContext.nodeList.Add(2);
        nodeContext.nodeList.Add(13);
        nodeContext.nodeList.Add(15);
        _worldMapNodeList.Add(nodeContext);

        nodeContext = new WorldMapNodeContext(2, new Vector3(5, 0, 3), false);
        nodeContext.nodeList.Add(3);
        _worldMapNodeList.Add(nodeContext);

        nodeContext = new WorldMapNodeContext(3, new Vector3(7, 0, 4), false);
        _worldMapNodeList.Add(nodeContext);

        nodeContext = new WorldMapNodeContext(4, new Vector3(8.50f, 0.0f, 5), true);
        nodeContext.nodeList.Add(3);
        nodeContext.nodeList.Add(5);
        nodeContext.nodeList.Add(7);
        _worldMapNodeList.Add(nodeContext);

        nodeContext = new WorldMapNodeContext(5, new Vector3(8.5f, 0.0f, 7), false);
        nodeContext.nodeList.Add(6);
        _worldMapNodeList.Add(nodeContext);

        nodeContext = new WorldMapNodeContext(6, new Vector3(9f, 0.0f, 9), true);
        nodeContext.nodeList.Add(10);
        _worldMapNodeList.Add(nodeContext);

        nodeContext = new WorldMapNodeContext(7, new Vector3(10.5f, 0.0f, 5), false);
        nodeContext.nodeList.Add(8);
        _worldMapNodeList.Add(nodeContext);

        nodeContext = new WorldMapNodeContext(8, new Vector3(12.5f, 0.0f, 5), false);
        nodeContext.nodeList.Add(9);
        _worldMapNodeList.Add(nodeContext);

        nodeContext = new WorldMapNodeContext(9, new Vector3(14, 0.0f, 5), true);
        _worldMapNodeList.Add(nodeContext);

        nodeContext = new WorldMapNodeContext(10, new Vector3(6f, 0.0f, 9), false);
        nodeContext.nodeList.Add(11);
        _worldMapNodeList.Add(nodeContext);

        nodeContext = new WorldMapNodeContext(11, new Vector3(4f, 0.0f, 9), false);
        nodeContext.nodeList.Add(12);
        _worldMapNodeList.Add(nodeContext);

        nodeContext = new WorldMapNodeContext(12, new Vector3(2, 0.0f, 9), true);
        _worldMapNodeList.Add(nodeContext);

        nodeContext = new WorldMapNodeContext(13, new Vector3(4f, 0.0f, 4), false);
        nodeContext.nodeList.Add(14);
        _worldMapNodeList.Add(nodeContext);

        nodeContext = new WorldMapNodeContext(14, new Vector3(5f, 0.0f, 6), false);
        _worldMapNodeList.Add(nodeContext);

        nodeContext = new WorldMapNodeContext(15, new Vector3(1f, 0.0f, 4), false);
        _worldMapNodeList.Add(nodeContext);

        // The matrix is built first; each node's InitAdjacent then receives the matrix's way
        // cells, so adjacency can only be set once the matrix exists.
        var graph = new WorldMapWayMatrix(_worldMapNodeList, null);

        foreach (var context in _worldMapNodeList)
        {
            context.InitAdjacent(graph._wayCellList);
        }

        return graph;
    }

    [Test]
    public void WorldMapWayGraph()
    {
        var graph = PrepareGraph();

        var way = new WorldMapWay {isWayBetweenTwoTowns = true};
        way.nodeIdList.Add(1);
        way.nodeIdList.Add(2);
        way.nodeIdList.Add(3);
        way.nodeIdList.Add(4);

        // Lookup is expected to work in both directions, giving a way equal by IsEquals to the
        // 1-2-3-4 node list.
        Assert.IsTrue(graph.Get(4, 1).IsEquals(way));
        Assert.IsTrue(graph.Get(1, 4).IsEquals(way));

        way = new WorldMapWay { isWayBetweenTwoTowns = true };
        way.nodeIdList.Add(4);
        way.nodeIdList.Add(7);
        way.nodeIdList.Add(8);
        way.nodeIdList.Add(9);

        Assert.IsTrue(graph.Get(4, 9).IsEquals(way));
        Assert.IsTrue(graph.Get(9, 4).IsEquals(way));
    }

    [Test]
    public void WorldMapMatrixTest()
    {
        var way1 = new WorldMapWay();
        way1.nodeIdList.Add(1);
        way1.nodeIdList.Add(2);
        way1.nodeIdList.Add(3);

        var way2 = new WorldMapWay();
        way2.nodeIdList.Add(3);
        way2.nodeIdList.Add(7);
        way2.nodeIdList.Add(9);

        var graph = new WorldMapWayMatrix(null, null);

        graph.Add(way1);
        graph.Add(way2);

        // Only end-to-end pairs are found. 1 to 2 is an inner hop of way1 and yields null, while
        // 1-3 and 3-1 both return the same way1 instance, compared by reference.
        var way = graph.Get(1, 2);
        Assert.IsTrue(way == null);

        way = graph.Get(1, 3);
        Assert.IsTrue(way == way1);

        way = graph.Get(3, 1);
        Assert.IsTrue(way == way1);

        way = graph.Get(3, 9);
        Assert.IsTrue(way == way2);

        way = graph.Get(9, 3);
        Assert.IsTrue(way == way2);
    }

    [Test]
    public void SplineMovementTest()
    {
        var point0 = new Vector3(0, 1, 0);
        var point1 = new Vector3(3, 2, 1);
        var point2 = new Vector3(6, 3, -1);
        var point3 = new Vector3(0, 4, 9);

        var spline = new Spline(point0, point1, point2, point3, true);

        const int steps = 5;
        for (int i = 0; i < steps; i++)
        {
            var x = 0.2f * i;
            var u = 1 - x;

            // Cubic Bezier in Bernstein form. At x = 0.2, u = 0.8, the weights 0.512, 0.384, 0.096
            // and 0.008 sum to 1. The loop checks x = 0 to 0.8 and never reaches 1.
            var calculatedPoint = u * u * u * point0 + x * u * u * point1 * 3 + x * x * u * point2 * 3 +
                                  x * x * x * point3;

            Assert.IsTrue(MathHelper.AreFloatsEqual(spline.Evaluate(x).x, calculatedPoint.x));
            Assert.IsTrue(MathHelper.AreFloatsEqual(spline.Evaluate(x).y, calculatedPoint.y));
            Assert.IsTrue(MathHelper.AreFloatsEqual(spline.Evaluate(x).z, calculatedPoint.z));
        }
    }

    [Test]
    public void RouteCreationTest()
    {
        WorldMapRoute route;

        var sData = new RouteSaveData
        {
            isMoving = true,
            startNodeId = 1,
            currentRouteIndex = 2
        };

        sData.startNodeId = 1;
        sData.way = new List<int> {1, 2, 3, 4, 5, 6, 7, 8};

        // currentRouteIndex 2 into way {1..8} is expected to give current node 3, start 1 and
        // destination 8, the last entry.
        route = new WorldMapRoute(sData, false);
        Assert.IsTrue(route.CanMove());
        Assert.IsTrue(route.StartNodeID == 1);
        Assert.IsTrue(route.DestinationNodeID == 8);
        Assert.IsTrue(route.CurrentNodeID == 3);

        var startNode = 5;
        var endNode = 15;
        var nodes = new List<int> {5, 7, 8, 9, 10, 11, 12, 13, 14, 15};

        var wmRoute = new Route(startNode, endNode, nodes);
        route = new WorldMapRoute(wmRoute, false);
        Assert.IsTrue(route.CanMove());
        Assert.IsTrue(route.StartNodeID == 5);
        Assert.IsTrue(route.DestinationNodeID == 15);
        Assert.IsTrue(route.CurrentNodeID == 5);

        // Reversing is expected to swap start and destination, so the route rebuilt from it starts
        // and stands at 15.
        wmRoute.Reverse();

        route = new WorldMapRoute(wmRoute, false);
        Assert.IsTrue(route.CanMove());
        Assert.IsTrue(route.StartNodeID == 15);
        Assert.IsTrue(route.DestinationNodeID == 5);
        Assert.IsTrue(route.CurrentNodeID == 15);
    }

    /// <summary>
    /// Test creating routes matrix
    /// </summary>
    [Test]
    public void RouteMatrixTest()
    {
        var graph = PrepareGraph();

        var routeMatrix = new WorldMapRouteMatrix(_worldMapNodeList, graph, false);

        // Expected paths: 1 to 6 is 1-2-3-4-5-6 (6 nodes), and 1 to 12 continues with 10-11-12 (9
        // nodes). 12 to 9 is 12-11-10-6-5-4-7-8-9 (9 nodes), so index 2 is 10.
        var route = routeMatrix.GetRoute(1, 6);
        Assert.IsTrue(route != null);
        Assert.IsTrue(route.nodes.Count == 6);

        route = routeMatrix.GetRoute(1, 12);
        Assert.IsTrue(route != null);
        Assert.IsTrue(route.nodes.Count == 9);

        route = routeMatrix.GetRoute(12, 9);
        Assert.IsTrue(route != null);
        Assert.IsTrue(route.nodes.Count == 9);
        Assert.IsTrue(route.startNodeId == 12);
        Assert.IsTrue(route.destinationNodeId == 9);
        Assert.IsTrue(route.nodes[2] == 10);
    }

    [Test]
    public void RouteAdvancingTest()
    {
        var graph = PrepareGraph();

        var routeMatrix = new WorldMapRouteMatrix(_worldMapNodeList, graph, false);

        var route = routeMatrix.GetRoute(12, 9);
        Assert.IsTrue(route != null);

        var wayRoute = new WorldMapRoute(route, false);
        Assert.IsTrue(wayRoute.CurrentNodeID == 12);
        Assert.IsTrue(wayRoute.CanMove());

        // Called before the Advance steps; each Advance with these arguments is expected to move
        // exactly one node along 12, 11, 10, 6.
        wayRoute.StartMoving();
        wayRoute.Advance(1, 1, true, graph.WayGraph);
        Assert.IsTrue(wayRoute.CurrentNodeID == 11);

        wayRoute.Advance(1, 1, true, graph.WayGraph);
        Assert.IsTrue(wayRoute.CurrentNodeID == 10);

        wayRoute.Advance(1, 1, true, graph.WayGraph);
        Assert.IsTrue(wayRoute.CurrentNodeID == 6);
    }

    #endregion
}
