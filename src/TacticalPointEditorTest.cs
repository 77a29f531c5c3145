/*
 * Works out, on small hand-built waypoint graphs and on one loaded mini-game model, two things:
 * which waypoints each tactical point can reach, and what path and distance each waypoint has to
 * every tactical point. Each test builds WaypointNode instances and calls Init on them with a
 * shared dummy position provider. It joins them with LinkWith and marks some nodes as tactical
 * points by giving them a tacticalPointEditorContext. Checker methods then run the
 * TacticalPointEditorHelpers fills, compare the int accessibility arrays and the per-node path and
 * distance data with literal expectations, and assert that WalkableNodesPool has as many available
 * items afterwards as before. Tactical points are numbered in the order their nodes appear in the
 * waypoint list, and every expected per-point array is indexed that way.
 */
using System.Collections.Generic;

using UnityEngine;

using NUnit.Framework;


/// <summary>
/// Editor functions that are called from system context menu and tested independently
/// </summary>
[TestFixture]
public class TacticalPointEditorTest : BaseTest
{
    // mini-game context used for performance tests
    private const string MiniGameContextUri = "Database/System/TacticalPoints/Model/UnitTestContexts/MiniGameContextUnitTest";

    /// <summary>
    /// Rebuilt before every test in SetupTest and passed to each node's Init; it is the nested
    /// dummy provider from WalkableNodeTest.
    /// </summary>
    private IWorldPositionProvider _positionProvider;
    /// <summary>
    /// Fresh pathfinder for each test, handed to the fill helpers; the batch per-node checker
    /// passes null instead because it only reads results that are already filled.
    /// </summary>
    private NodesPathfinder _pathfinder;

    public TacticalPointEditorTest()
    {
    }

    /// <summary>
    /// Runs before each test, so every test starts with its own provider and pathfinder instead of
    /// ones used by an earlier test.
    /// </summary>
    [SetUp]
    public override void SetupTest()
    {
        // Base setup runs first, before this fixture's own fields are rebuilt.
        base.SetupTest();
        this._positionProvider = new WalkableNodeTest.DummyPositionProvider();
        this._pathfinder = new NodesPathfinder();
    }

    /// <summary>
    /// A single node that is itself the tactical point. The search from it can only mark itself,
    /// with all three search bits (7), and its own path to the point is the one-element path [0] at
    /// distance 0.
    /// </summary>
    [Test]
    public void SelfLinkPointAccessiblityTest()
    {
        var nodeWithTp = new WaypointNode()
        {
            position = new Vector2(0.0f, 0.0f),
        };

        nodeWithTp.Init(this._positionProvider);
        nodeWithTp.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "zzz",
        };

        var waypoints = new List<WaypointNode>() { nodeWithTp };

        TacticalPointEditorTest.FillAndCheckTacticalPointAccessiblity(nodeWithTp, waypoints, this._pathfinder,
            null, true, true, new int[1] { 7 }, 7);
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodeWithTp, waypoints, this._pathfinder,
            new int[1][] { new int[1] { 0 } }, new float[1] { 0.0f }, true, true, true);

        WalkableNodesPool.Free(10);
    }

    [Test]
    public void SimpleLinksPointAccessiblityTest()
    {
        // Ids match each node's position in the waypoints list, and expected paths are written in
        // these Ids.
        var nodeWithTp = new WaypointNode()
        {
            position = new Vector2(0.0f, 0.0f),
            Id = 0,
        };
        nodeWithTp.Init(this._positionProvider);
        
        var nodeTo = new WaypointNode()
        {
            position = new Vector2(1.0f, 0.0f),
            Id = 1
        };
        nodeTo.Init(this._positionProvider);
        // The 1.0f given here equals the Euclidean distance from (0,0) to (1,0), so it is also the
        // 1.0f expected as node 0's distance below.
        nodeWithTp.LinkWith(nodeTo, 1.0f);
        nodeTo.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "zzz",
        };

        var waypoints = new List<WaypointNode>() { nodeWithTp, nodeTo };

        // Read against the search mask, node 0 gets 5 (Forward 1 plus Bidriectional 4) because the
        // Backward search from node 1 does not reach it; the tactical node itself carries all
        // three bits, 7.
        TacticalPointEditorTest.FillAndCheckTacticalPointAccessiblity(nodeTo, waypoints, this._pathfinder,
            null, true, true, new int[2] { 5, 7 }, 7);
        // Node 0 reaches the only tactical point along [0, 1] at distance 1; the tactical node
        // itself gets the path [1] at distance 0.
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodeWithTp, waypoints, this._pathfinder,
            new int[][] { new int[2] { 0, 1 } }, new float[1] { 1.0f }, true, true, true);
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodeTo, waypoints, this._pathfinder,
            new int[][] { new int[1] { 1 } }, new float[1] { 0.0f }, true, true, true);

        WalkableNodesPool.Free(10);
    }

    /// <summary>
    /// Same graph as SimpleLinksPointAccessiblityTest, but each result field is seeded with stale
    /// data first and the null precondition check is turned off. The expectations are unchanged, so
    /// the fills must replace what was there rather than merge with it.
    /// </summary>
    [Test]
    public void NotNullPointAccessiblityTest()
    {
        var nodeWithTp = new WaypointNode()
        {
            position = new Vector2(0.0f, 0.0f),
            Id = 0,
        };
        nodeWithTp.Init(this._positionProvider);
        
        var nodeTo = new WaypointNode()
        {
            position = new Vector2(1.0f, 0.0f),
            Id = 1
        };
        nodeTo.Init(this._positionProvider);
        nodeWithTp.LinkWith(nodeTo, 1.0f);
        nodeTo.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "zzz",
        };
        // A stale array of 4 entries for a 2-node list; the checker's length assertion passes only
        // if the fill replaces it with a 2-entry array.
        nodeTo.tacticalPointEditorContext.accessibility = new int[4]{ 0, 1, 0, 1 };

        var waypoints = new List<WaypointNode>() { nodeWithTp, nodeTo };

        TacticalPointEditorTest.FillAndCheckTacticalPointAccessiblity(nodeTo, waypoints, this._pathfinder,
            null, true, false, new int[2] { 5, 7 }, 7);
        // Two stale entries where only one tactical point exists; the result must come back with
        // length 1, and these junk paths and distances must not survive.
        nodeWithTp.tacticalPointsAccessibility = new WaypointNode.TacticalPointAccessibilityData[2]
        {
            new WaypointNode.TacticalPointAccessibilityData()
            {
                tacticalPointPath = new int[2] { 2, 6 },
                tacticalPointDistance = 2.0f,
            },
            new WaypointNode.TacticalPointAccessibilityData()
            {
                tacticalPointPath = new int[3] { 1, 3, 4 },
                tacticalPointDistance = 27.0f,
            }
        };
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodeWithTp, waypoints, this._pathfinder,
            new int[][] { new int[2] { 0, 1 } }, new float[1] { 1.0f }, true, false, true);
        // Three stale entries for the tactical node, one with a negative distance; after the fill
        // it must again hold one entry with path [1] at distance 0.
        nodeTo.tacticalPointsAccessibility = new WaypointNode.TacticalPointAccessibilityData[3]
        {
            new WaypointNode.TacticalPointAccessibilityData()
            {
                tacticalPointPath = new int[3] { 2, 6, 5 },
                tacticalPointDistance = 0.5f,
            },
            new WaypointNode.TacticalPointAccessibilityData()
            {
                tacticalPointPath = new int[2] { 1, 4 },
                tacticalPointDistance = -15.0f,
            },
            new WaypointNode.TacticalPointAccessibilityData()
            {
                tacticalPointPath = new int[1] { 8 },
                tacticalPointDistance = 1.0f,
            }
        };
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodeTo, waypoints, this._pathfinder,
            new int[][] { new int[1] { 1 } }, new float[1] { 0.0f }, true, false, true);

        WalkableNodesPool.Free(10);
    }

    /// <summary>
    /// Two separate pairs: node 0 with tactical node 2 ("aaa"), and node 3 with tactical node 1
    /// ("zzz"). No chain of links joins the pairs, so each node is expected to get a null path and
    /// float.MaxValue for the tactical point in the other pair.
    /// </summary>
    [Test]
    public void DeadLinksPointAccessiblityTest()
    {
        var nodeWithTp = new WaypointNode()
        {
            position = new Vector2(0.0f, 0.0f),
            Id = 0,
        };
        nodeWithTp.Init(this._positionProvider);

        var singlePath = new WaypointNode()
        {
            position = new Vector2(1.0f, 0.0f),
            Id = 1,
        };
        singlePath.Init(this._positionProvider);
        singlePath.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "zzz",
        };

        var secondaryPath = new WaypointNode()
        {
            position = new Vector2(-1.0f, 0.0f),
            Id = 2,
        };
        secondaryPath.Init(this._positionProvider);
        secondaryPath.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "aaa",
        };
        nodeWithTp.LinkWith(secondaryPath, 1.0f);

        var nodeBehind = new WaypointNode()
        {
            position = new Vector2(0.0f, -1.0f),
            Id = 3,
        };
        nodeBehind.Init(this._positionProvider);
        nodeBehind.LinkWith(singlePath, 1.0f);

        var waypoints = new List<WaypointNode>() { nodeWithTp, singlePath, secondaryPath, nodeBehind };

        // Only node 1's point is searched. Nodes 0 and 2 stay 0 because nothing connects them to
        // it, and node 3 gets 5, as node 0 did in the two-node case.
        TacticalPointEditorTest.FillAndCheckTacticalPointAccessiblity(singlePath, waypoints, this._pathfinder,
            null, true, true, new int[4] { 0, 7, 0, 5 }, 7);
        // Tactical point indices follow list order, not URI order: index 0 is node 1 ("zzz") and
        // index 1 is node 2 ("aaa").
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodeWithTp, waypoints, this._pathfinder,
            new int[][] { null, new int[2] { 0, 2 } }, new float[2] { float.MaxValue, 1f }, true, true, true);
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(singlePath, waypoints, this._pathfinder,
            new int[][] { new int[1] { 1 }, null }, new float[2] { 0.0f, float.MaxValue }, true, true, true);
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(secondaryPath, waypoints, this._pathfinder,
            new int[][] { null, new int[1] { 2 } }, new float[2] { float.MaxValue, 0.0f }, true, true, true);
        // Node 3 at (0,-1) to node 1 at (1,0) is sqrt(1 + 1) = sqrt(2). The expected distance is
        // therefore the Euclidean length between positions, not the 1.0f passed to LinkWith.
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodeBehind, waypoints, this._pathfinder,
            new int[][] { new int[2] { 3, 1 }, null }, new float[2] { Mathf.Sqrt(2.0f), float.MaxValue }, true, true, true);

        WalkableNodesPool.Free(10);
    }

    /// <summary>
    /// A chain built with nodeWithTp.LinkWith(singlePath), singlePath.LinkWith(secondaryPath) and
    /// secondaryPath.LinkWith(nodeBehind), with tactical points at nodes 0, 1 and 2. Node 1 shares
    /// node 0's URI but still counts as its own point.
    /// </summary>
    [Test]
    public void BackwardLinksPointAccessiblityTest()
    {
        var nodeWithTp = new WaypointNode()
        {
            position = new Vector2(0.0f, 0.0f),
            Id = 0,
        };
        nodeWithTp.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "zzz",
        };
        nodeWithTp.Init(this._positionProvider);

        var singlePath = new WaypointNode()
        {
            position = new Vector2(1.0f, 0.0f),
            Id = 1,
        };
        singlePath.Init(this._positionProvider);
        singlePath.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "zzz",
        };
        nodeWithTp.LinkWith(singlePath, 1.0f);

        var secondaryPath = new WaypointNode()
        {
            position = new Vector2(-1.0f, 0.0f),
            Id = 2,
        };
        secondaryPath.Init(this._positionProvider);
        secondaryPath.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "aaa",
        };
        singlePath.LinkWith(secondaryPath, 1.0f);

        var nodeBehind = new WaypointNode()
        {
            position = new Vector2(0.0f, -1.0f),
            Id = 3,
        };
        nodeBehind.Init(this._positionProvider);
        secondaryPath.LinkWith(nodeBehind, 1.0f);

        var waypoints = new List<WaypointNode>() { nodeWithTp, singlePath, secondaryPath, nodeBehind };

        // Searching from node 0, every later node gets 6 (Backward 2 plus Bidriectional 4). This
        // mirrors the 5 seen in tests where the LinkWith calls lead into the tactical node.
        TacticalPointEditorTest.FillAndCheckTacticalPointAccessiblity(nodeWithTp, waypoints, this._pathfinder,
            null, true, true, new int[4] { 7, 6, 6, 6 }, 7);
        // Three tactical points, so three entries per node. Distances add Euclidean leg lengths: 0
        // to 1 is 1 and (1,0) to (-1,0) is 2, which gives 3 for [0, 1, 2].
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodeWithTp, waypoints, this._pathfinder,
            new int[][] { new int[1] { 0 }, new int[2] { 0, 1 }, new int[3] { 0, 1, 2 } }, new float[3] { 0, 1, 3 }, true, true, true);
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(singlePath, waypoints, this._pathfinder,
            new int[][] { new int[2] { 1, 0 }, new int[1] { 1 }, new int[2] { 1, 2 } }, new float[3] { 1, 0, 2 }, true, true, true);
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(secondaryPath, waypoints, this._pathfinder,
            new int[][] { new int[3] { 2, 1, 0 }, new int[2] { 2, 1 }, new int[1] { 2 } }, new float[3] { 3, 2, 0 }, true, true, true);
        // Node 3 walks the chain in reverse. Its first leg, to node 2, is sqrt(2), so reaching
        // node 0 costs sqrt(2) + 2 + 1.
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodeBehind, waypoints, this._pathfinder,
            new int[][] { new int[4] { 3, 2, 1, 0 }, new int[3] { 3, 2, 1 }, new int[2] { 3, 2 } },
            new float[3] { Mathf.Sqrt(2.0f) + 2.0f + 1.0f, Mathf.Sqrt(2.0f) + 2.0f, Mathf.Sqrt(2.0f) }, true, true, true);

        WalkableNodesPool.Free(10);
    }

    [Test]
    public void ForwardLinksPointAccessiblityOnlyTest()
    {
        var nodeWithTp = new WaypointNode()
        {
            position = new Vector2(0.0f, 0.0f),
            Id = 0,
        };
        nodeWithTp.Init(this._positionProvider);

        var nodeTo = new WaypointNode()
        {
            position = new Vector2(1.0f, 0.0f),
            Id = 1
        };
        nodeTo.Init(this._positionProvider);
        nodeWithTp.LinkWith(nodeTo, 1.0f);
        nodeTo.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "zzz",
        };

        var waypoints = new List<WaypointNode>() { nodeWithTp, nodeTo };

        // Same graph as SimpleLinksPointAccessiblityTest, but mask 1 runs only the Forward search,
        // so both nodes must hold exactly 1. The per-node expectations stay the same because that
        // fill takes no mask.
        TacticalPointEditorTest.FillAndCheckTacticalPointAccessiblity(nodeTo, waypoints, this._pathfinder,
            null, true, true, new int[2] { 1, 1 }, 1);
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodeWithTp, waypoints, this._pathfinder,
            new int[][] { new int[2] { 0, 1 } }, new float[1] { 1.0f }, true, true, true);
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodeTo, waypoints, this._pathfinder,
            new int[][] { new int[1] { 1 } }, new float[1] { 0.0f }, true, true, true);

        WalkableNodesPool.Free(10);
    }

    [Test]
    public void BackwardLinksPointAccessiblityOnlyTest()
    {
        var nodeWithTp = new WaypointNode()
        {
            position = new Vector2(0.0f, 0.0f),
            Id = 0,
        };
        nodeWithTp.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "zzz",
        };
        nodeWithTp.Init(this._positionProvider);

        var singlePath = new WaypointNode()
        {
            position = new Vector2(1.0f, 0.0f),
            Id = 1,
        };
        singlePath.Init(this._positionProvider);
        singlePath.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "zzz",
        };
        nodeWithTp.LinkWith(singlePath, 1.0f);

        var secondaryPath = new WaypointNode()
        {
            position = new Vector2(-1.0f, 0.0f),
            Id = 2,
        };
        secondaryPath.Init(this._positionProvider);
        secondaryPath.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "aaa",
        };
        singlePath.LinkWith(secondaryPath, 1.0f);

        var nodeBehind = new WaypointNode()
        {
            position = new Vector2(0.0f, -1.0f),
            Id = 3,
        };
        nodeBehind.Init(this._positionProvider);
        secondaryPath.LinkWith(nodeBehind, 1.0f);

        var waypoints = new List<WaypointNode>() { nodeWithTp, singlePath, secondaryPath, nodeBehind };

        // Mask 2 runs only the Backward search, and every node in the chain, the tactical node
        // included, must hold exactly 2. The per-node paths repeat those of
        // BackwardLinksPointAccessiblityTest.
        TacticalPointEditorTest.FillAndCheckTacticalPointAccessiblity(nodeWithTp, waypoints, this._pathfinder,
            null, true, true, new int[4] { 2, 2, 2, 2 }, 2);
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodeWithTp, waypoints, this._pathfinder,
            new int[][] { new int[1] { 0 }, new int[2] { 0, 1 }, new int[3] { 0, 1, 2 } }, new float[3] { 0, 1, 3 }, true, true, true);
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(singlePath, waypoints, this._pathfinder,
            new int[][] { new int[2] { 1, 0 }, new int[1] { 1 }, new int[2] { 1, 2 } }, new float[3] { 1, 0, 2 }, true, true, true);
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(secondaryPath, waypoints, this._pathfinder,
            new int[][] { new int[3] { 2, 1, 0 }, new int[2] { 2, 1 }, new int[1] { 2 } }, new float[3] { 3, 2, 0 }, true, true, true);
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodeBehind, waypoints, this._pathfinder,
            new int[][] { new int[4] { 3, 2, 1, 0 }, new int[3] { 3, 2, 1 }, new int[2] { 3, 2 } },
            new float[3] { Mathf.Sqrt(2.0f) + 2.0f + 1.0f, Mathf.Sqrt(2.0f) + 2.0f, Mathf.Sqrt(2.0f) }, true, true, true);

        WalkableNodesPool.Free(10);
    }

    /// <summary>
    /// Ten nodes, with tactical points at node 1 ("zzz"), node 2 ("aaa"), node 4 and node 7 (both
    /// "bbb"). That makes four points, because the two sharing a URI count separately. Node 4 has
    /// two routes to node 7: via node 5 it costs 1 + 1 = 2, and via node 6 it costs 2 + sqrt(2), so
    /// the shorter [4, 5, 7] is expected.
    /// </summary>
    [Test]
    public void ComplexPointAccessiblityTest()
    {
        var nodeWithTp = new WaypointNode()
        {
            position = new Vector2(0.0f, 0.0f),
            Id = 0,
        };
        nodeWithTp.Init(this._positionProvider);

        var nodePath1 = new WaypointNode()
        {
            position = new Vector2(1.0f, 0.0f),
            Id = 1,
        };
        nodePath1.Init(this._positionProvider);
        nodePath1.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "zzz",
        };

        var nodePath2 = new WaypointNode()
        {
            position = new Vector2(-1.0f, 0.0f),
            Id = 2,
        };
        nodePath2.Init(this._positionProvider);
        nodePath2.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "aaa",
        };
        nodeWithTp.LinkWith(nodePath2, 1.0f);

        var nodeBehind = new WaypointNode()
        {
            position = new Vector2(0.0f, -1.0f),
            Id = 3,
        };
        nodeBehind.Init(this._positionProvider);
        nodeBehind.LinkWith(nodePath1, 1.0f);

        var node_1 = new WaypointNode()
        {
            position = new Vector2(1.0f, 1.0f),
            Id = 4,
        };
        node_1.Init(this._positionProvider);
        nodePath2.LinkWith(node_1, 1.0f);
        node_1.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "bbb",
        };

        var node_2 = new WaypointNode()
        {
            position = new Vector2(2.0f, 1.0f),
            Id = 5,
        };
        node_2.Init(this._positionProvider);
        node_1.LinkWith(node_2, 1.0f);

        var node_3 = new WaypointNode()
        {
            position = new Vector2(1.0f, 3.0f),
            Id = 6,
        };
        node_3.Init(this._positionProvider);
        node_1.LinkWith(node_3, 1.0f);

        var node_4 = new WaypointNode()
        {
            position = new Vector2(2.0f, 2.0f),
            Id = 7,
        };
        node_4.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "bbb",
        };
        node_4.Init(this._positionProvider);
        node_2.LinkWith(node_4, 1.0f);
        node_3.LinkWith(node_4, 1.0f);

        var node_5 = new WaypointNode()
        {
            position = new Vector2(-1.0f, -1.0f),
            Id = 8,
        };
        node_5.Init(this._positionProvider);
        node_5.LinkWith(nodeBehind, 1.0f);

        var node_6 = new WaypointNode()
        {
            position = new Vector2(-2.0f, 1.0f),
            Id = 9,
        };
        node_6.Init(this._positionProvider);
        node_6.LinkWith(nodeBehind, 1.0f);

        var waypoints = new List<WaypointNode>() { nodeWithTp, nodePath1, nodePath2, nodeBehind, node_1, node_2, node_3, node_4, node_5, node_6 };

        // From node 7, nodes 0, 2, 4, 5 and 6 lie on chains of LinkWith calls that lead into it,
        // and they get 5. Nodes 1, 3, 8 and 9 form another component and stay 0.
        TacticalPointEditorTest.FillAndCheckTacticalPointAccessiblity(node_4, waypoints, this._pathfinder,
            null, true, true, new int[] { 5, 0, 5, 0, 5, 5, 5, 7, 0, 0 }, 7);
        // Node 0 to node 7 sums 1 (node 0 to node 2), sqrt(5) (from (-1,0) to (1,1)), then 1 and
        // 1, giving 3 + sqrt(5).
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodeWithTp, waypoints, this._pathfinder,
            new int[][]
            {
                null,
                new int[2] { 0, 2 },
                new int[3] { 0, 2, 4 },
                new int[5] { 0, 2, 4, 5, 7 },
            },
            new float[]
            {
                float.MaxValue,
                1.0f,
                1.0f + Mathf.Sqrt(5.0f),
                3f + Mathf.Sqrt(5.0f),
            }, true, true, true);
        // Node 1's component holds no other tactical point, so only index 0, which is node 1
        // itself, is reachable.
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodePath1, waypoints, this._pathfinder,
            new int[][]
            {
                new int[1] { 1 },
                null,
                null,
                null
            },
            new float[]
            {
                0f,
                float.MaxValue,
                float.MaxValue,
                float.MaxValue
            }, true, true, true);
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodePath2, waypoints, this._pathfinder,
            new int[][]
            {
                null,
                new int[1] { 2 },
                new int[2] { 2, 4 },
                new int[4] { 2, 4, 5, 7 },
            },
            new float[]
            {
                float.MaxValue,
                0f,
                Mathf.Sqrt(5.0f),
                2f + Mathf.Sqrt(5.0f),
            }, true, true, true);
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodeBehind, waypoints, this._pathfinder,
            new int[][]
            {
                new int[2] { 3, 1 },
                null,
                null,
                null,
            },
            new float[]
            {
                Mathf.Sqrt(2.0f),
                float.MaxValue,
                float.MaxValue,
                float.MaxValue
            }, true, true, true);
        // Node 4 is itself point index 2 (path [4], distance 0). It reaches node 2 over one
        // sqrt(5) leg and node 7 over two unit legs.
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(node_1, waypoints, this._pathfinder,
            new int[][]
            {
                null,
                new int[2] { 4, 2 },
                new int[1] { 4 },
                new int[3] { 4, 5, 7 },
            },
            new float[]
            {
                float.MaxValue,
                Mathf.Sqrt(5.0f),
                0f,
                1f + 1f
            }, true, true, true);
        // Node 5 at (2,1) reaches node 2 back through node 4: 1 + sqrt(5).
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(node_2, waypoints, this._pathfinder,
            new int[][]
            {
                null,
                new int[3] { 5, 4, 2 },
                new int[2] { 5, 4 },
                new int[2] { 5, 7 },
            },
            new float[]
            {
                float.MaxValue,
                Mathf.Sqrt(5.0f) + 1f,
                1f,
                1f,
            }, true, true, true);
        // Node 6 reaches node 7 directly at sqrt(2), from (1,3) to (2,2), but reaches node 2 only
        // through node 4: 2 + sqrt(5).
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(node_3, waypoints, this._pathfinder,
            new int[][]
            {
                null,
                new int[3] { 6, 4, 2 },
                new int[2] { 6, 4 },
                new int[2] { 6, 7 },
            },
            new float[]
            {
                float.MaxValue,
                2f + Mathf.Sqrt(5.0f),
                2f,
                Mathf.Sqrt(2.0f),
            }, true, true, true);
        // Paths from node 7 go back through node 5 rather than node 6, because 1 + 1 is less than
        // sqrt(2) + 2.
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(node_4, waypoints, this._pathfinder,
            new int[][]
            {
                null,
                new int[4] { 7, 5, 4, 2 },
                new int[3] { 7, 5, 4 },
                new int[1] { 7 },
            },
            new float[]
            {
                float.MaxValue,
                2f + Mathf.Sqrt(5.0f),
                2f,
                0f
            }, true, true, true);
        // Node 8 at (-1,-1) is 1 from node 3, then sqrt(2) on to node 1.
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(node_5, waypoints, this._pathfinder,
            new int[][]
            {
                new int[3] { 8, 3, 1 },
                null,
                null,
                null,
            },
            new float[]
            {
                Mathf.Sqrt(2.0f) + 1f,
                float.MaxValue,
                float.MaxValue,
                float.MaxValue
            }, true, true, true);
        // Node 9 at (-2,1) to node 3 at (0,-1) is sqrt(8), then sqrt(2) on to node 1.
        TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(node_6, waypoints, this._pathfinder,
            new int[][]
            {
                new int[3] { 9, 3, 1 },
                null,
                null,
                null,
            },
            new float[]
            {
                Mathf.Sqrt(2.0f) + Mathf.Sqrt(8.0f),
                float.MaxValue,
                float.MaxValue,
                float.MaxValue
            }, true, true, true);

        WalkableNodesPool.Free(10);
    }

    // check assessibility analysis for one waypoint
    private static void FillAndCheckTacticalPointAccessiblity(WaypointNode nodeWithTp, List<WaypointNode> waypoints, NodesPathfinder pathfinder,
        bool[] accesibilityCheck, bool checkPoolSize = true, bool checkAccessibilityNull = true, int[] accesibilityCheckInt = null,
        int searchMask = 7)
    {
        // Count of available pool items before any fill. When checkPoolSize is set it is compared
        // at the end, so the helper must return everything it takes from WalkableNodesPool.
        var free = WalkableNodesPool.AvailableItemsCount;

        // With checkAccessibilityNull set, the node must start without an accessibility array.
        // Callers that seed stale data or reuse loaded data either turn this off or null the field
        // first.
        if (checkAccessibilityNull)
        {
            Assert.IsTrue(nodeWithTp.tacticalPointEditorContext.accessibility == null);
        }

        // searchMask selects which searches run, always in this order: bit 1 Forward, bit 2
        // Backward, bit 4 Bidriectional, so 7 runs all three. Tests using mask 1 or mask 2 expect
        // exactly that bit's value, which is why the expected numbers elsewhere read as sums of
        // these bits.
        if ((searchMask & 1) != 0)
        {
            TacticalPointEditorHelpers.FillAccessibleWaypointsForTacticalPoint(nodeWithTp, waypoints, pathfinder, EGraphKind.Forward, false);
        }
        if ((searchMask & 2) != 0)
        {
            TacticalPointEditorHelpers.FillAccessibleWaypointsForTacticalPoint(nodeWithTp, waypoints, pathfinder, EGraphKind.Backward, true);
        }
        if ((searchMask & 4) != 0)
        {
            TacticalPointEditorHelpers.FillAccessibleWaypointsForTacticalPoint(nodeWithTp, waypoints, pathfinder, EGraphKind.Bidriectional, true);
        }

        // One entry per waypoint, indexed like the list, so the length must equal waypoints.Count.
        var accessiblity = nodeWithTp.tacticalPointEditorContext.accessibility;
        Assert.IsTrue(accessiblity != null);
        Assert.AreEqual(accessiblity.Length, waypoints.Count);
        for (int i = 0, n = accessiblity.Length; i < n; ++i)
        {
            // A bool expectation checks only reached (greater than 0) against not reached (0);
            // without one, the int expectation must match each value exactly. Every caller in this
            // fixture passes null for the bool array.
            if (accesibilityCheck != null)
            {
                if (accesibilityCheck[i])
                {
                    Assert.IsTrue(accessiblity[i] > 0);
                }
                else
                {
                    Assert.IsTrue(accessiblity[i] == 0);
                }
            }
            else
            {
                Assert.AreEqual(accesibilityCheckInt[i], accessiblity[i]);
            }
        }

        // The mini-game test turns this check off for its per-point refills.
        if (checkPoolSize)
        {
            Assert.AreEqual(free, WalkableNodesPool.AvailableItemsCount);
        }
    }

    /// <summary>
    /// Counts nodes whose context IsTacticalPointAvailable accepts. This count is the number of
    /// per-point entries every node must hold, and the order of those nodes in the list is the
    /// index order of the entries.
    /// </summary>
    private static int CountTacticalPoints(List<WaypointNode> nodes)
    {
        var ret = 0;
        for (int i = 0, n = nodes.Count; i < n; ++i)
        {
            if (TacticalPointEditorHelpers.IsTacticalPointAvailable(nodes[i].tacticalPointEditorContext))
            {
                ret++;
            }
        }
        return ret;
    }

    // check assessibility analysis for one waypoint
    private static void FillAndCheckWaypointNodeAccessiblityToTacticalPoints(WaypointNode node, List<WaypointNode> nodes,
        NodesPathfinder pathfinder, int[][] checkPaths, float[] checkDistances,
        bool checkPoolSize = true, bool checkAccessibilityNull = true, bool fillAccessibility = true, float gridScale = 1f)
    {
        // Pool snapshot, as in the per-point checker.
        var free = WalkableNodesPool.AvailableItemsCount;

        // Callers that seed stale data, or that filled everything in a batch first, turn this
        // precondition off.
        if (checkAccessibilityNull)
        {
            Assert.IsTrue(node.tacticalPointsAccessibility == null);
        }

        // With fillAccessibility off, the data already filled by
        // ParseAndFillAccessibleTacticalPointsForWaypointNodes is reused. The pathfinder is used
        // only by this call, which is why that caller can pass null.
        if (fillAccessibility)
        {
            TacticalPointEditorHelpers.FillAccessibleTacticalPointsForWaypointNode(node, nodes, pathfinder);
        }

        var tpCount = CountTacticalPoints(nodes);

        var accessiblity = node.tacticalPointsAccessibility;
        Assert.IsTrue(accessiblity != null);
        // The result, the expected paths and GetPathsCount must all equal the tactical point
        // count, so a node that cannot reach a point still holds an entry for it.
        Assert.AreEqual(accessiblity.Length, checkPaths.Length);
        Assert.AreEqual(accessiblity.Length, tpCount);
        Assert.AreEqual(node.GetPathsCount(), tpCount);
        Assert.AreEqual(node.GetPathsCount(), checkDistances.Length);
        for (int i = 0, n = tpCount; i < n; ++i)
        {
            // The float.MaxValue sentinel for an unreached point is left as it is; any other
            // expected distance is divided by gridScale. With gridScale 20, an expected 40 is
            // compared against a computed 2.
            var outerChek = checkDistances[i];
            if (!Mathf.Approximately(outerChek, float.MaxValue))
            {
                outerChek = outerChek / gridScale;
            }
            Assert.IsTrue(Mathf.Approximately(node.GetPathDistanceToTacticalPoint(i), outerChek));
            // If the returned path is null, the expectation must be null too. Otherwise each
            // element is compared with the expected Id at the same position, so a path starts at
            // this node and ends at the tactical point's node, as in [3, 2, 1, 0].
            var path = node.GetPathToTacticalPoint(i);
            if (path == null)
            {
                Assert.IsTrue(path == checkPaths[i]);
            }
            else
            {
                for (int j = 0, m = path.Length; j < m; ++j)
                {
                    Assert.AreEqual(path[j], checkPaths[i][j]);
                }
            }
        }

        if (checkPoolSize)
        {
            Assert.AreEqual(free, WalkableNodesPool.AvailableItemsCount);
        }
    }

    /// <summary>
    /// Runs the shared batch check with named tactical points.
    /// </summary>
    [Test]
    public void SeveralPointsAccessibilityUrisTest()
    {
        TacticalPointEditorTest.CheckSimpleAccessibility(this._positionProvider, this._pathfinder);
    }

    /// <summary>
    /// Repeats the same batch check with both tactical points marked as generated, against
    /// identical expectations.
    /// </summary>
    [Test]
    public void SeveralPointsAccessibilityUrisGenTest()
    {
        TacticalPointEditorTest.CheckSimpleAccessibility(this._positionProvider, this._pathfinder, true);
    }

    /// <summary>
    /// Builds the DeadLinksPointAccessiblityTest graph and checks it through the batch helpers,
    /// which fill every tactical point and every node in one call each instead of one at a time.
    /// </summary>
    private static void CheckSimpleAccessibility(IWorldPositionProvider positionProvider,
        NodesPathfinder pathfinder, bool useGeneratedPoints = false)
    {
        var nodeWithTp = new WaypointNode()
        {
            position = new Vector2(0.0f, 0.0f),
            Id = 0,
        };
        nodeWithTp.Init(positionProvider);

        var singlePath = new WaypointNode()
        {
            position = new Vector2(1.0f, 0.0f),
            Id = 1,
        };
        singlePath.Init(positionProvider);
        // With useGeneratedPoints, the URI is string.Empty and isGenerated is set. Both variants
        // are held to the same expectations, so node 1 must still count as the first tactical
        // point.
        singlePath.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = useGeneratedPoints ? string.Empty : "zzz",
            isGenerated = useGeneratedPoints,
        };

        var secondaryPath = new WaypointNode()
        {
            position = new Vector2(-1.0f, 0.0f),
            Id = 2,
        };
        secondaryPath.Init(positionProvider);
        secondaryPath.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "aaa",
            isGenerated = useGeneratedPoints,
        };
        nodeWithTp.LinkWith(secondaryPath, 1.0f);

        var nodeBehind = new WaypointNode()
        {
            position = new Vector2(0.0f, -1.0f),
            Id = 3,
        };
        nodeBehind.Init(positionProvider);
        nodeBehind.LinkWith(singlePath, 1.0f);

        // The eight expected values below are two rows of four: row 0 for the point at node 1 and
        // row 1 for the point at node 2, read by the batch checker at m * tpIdx + j.
        var waypoints = new List<WaypointNode>() { nodeWithTp, singlePath, secondaryPath, nodeBehind };

        // check that storage didn't spawn a new point
        TacticalPointEditorTest.FillAndCheckTacticalPointsAccessiblity(waypoints, pathfinder,
            null, new int[8] { 0, 7, 0, 5, 5, 0, 7, 0 });

        // One expectation row per node, in list order; each row holds one path and one distance
        // per tactical point.
        var checkPaths = new List<int[][]>();
        var checkDistances = new List<float[]>();

        checkPaths.Add(new int[][]
        {
            null,
            new int[2] { 0, 2 },
        });
        checkDistances.Add(new float[2] { float.MaxValue, 1f });

        checkPaths.Add(new int[][]
        {
            new int[1] { 1 },
            null,
        });
        checkDistances.Add(new float[2] { 0.0f, float.MaxValue });

        checkPaths.Add(new int[][]
        {
            null,
            new int[] { 2 }
        });
        checkDistances.Add(new float[2] { float.MaxValue, 0.0f });

        checkPaths.Add(new int[][]
        {
            new int[2] { 3, 1 },
            null,
        });
        checkDistances.Add(new float[2] { Mathf.Sqrt(2.0f), float.MaxValue });

        TacticalPointEditorTest.FillAndCheckAccessibleTacticalPointsForWaypointNodes(waypoints, pathfinder,
            checkPaths, checkDistances);
    }

    /// <summary>
    /// The ComplexPointAccessiblityTest graph, except that node 4 is no longer a tactical point and
    /// node 8 ("bbb") is one, checked through the batch helpers. Point indices are 0 = node 1, 1 =
    /// node 2, 2 = node 7 and 3 = node 8.
    /// </summary>
    [Test]
    public void ComplexPointsAccessibilityTest()
    {
        var nodeWithTp = new WaypointNode()
        {
            position = new Vector2(0.0f, 0.0f),
            Id = 0,
        };
        nodeWithTp.Init(this._positionProvider);

        var nodePath1 = new WaypointNode()
        {
            position = new Vector2(1.0f, 0.0f),
            Id = 1,
        };
        nodePath1.Init(this._positionProvider);
        nodePath1.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "zzz",
        };

        var nodePath2 = new WaypointNode()
        {
            position = new Vector2(-1.0f, 0.0f),
            Id = 2,
        };
        nodePath2.Init(this._positionProvider);
        nodePath2.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "aaa",
        };
        nodeWithTp.LinkWith(nodePath2, 1.0f);

        var nodeBehind = new WaypointNode()
        {
            position = new Vector2(0.0f, -1.0f),
            Id = 3,
        };
        nodeBehind.Init(this._positionProvider);
        nodeBehind.LinkWith(nodePath1, 1.0f);

        var node_1 = new WaypointNode()
        {
            position = new Vector2(1.0f, 1.0f),
            Id = 4,
        };
        node_1.Init(this._positionProvider);
        nodePath2.LinkWith(node_1, 1.0f);

        var node_2 = new WaypointNode()
        {
            position = new Vector2(2.0f, 1.0f),
            Id = 5,
        };
        node_2.Init(this._positionProvider);
        node_1.LinkWith(node_2, 1.0f);

        var node_3 = new WaypointNode()
        {
            position = new Vector2(1.0f, 3.0f),
            Id = 6,
        };
        node_3.Init(this._positionProvider);
        node_1.LinkWith(node_3, 1.0f);

        var node_4 = new WaypointNode()
        {
            position = new Vector2(2.0f, 2.0f),
            Id = 7,
        };
        node_4.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "bbb",
        };
        node_4.Init(this._positionProvider);
        node_2.LinkWith(node_4, 1.0f);
        node_3.LinkWith(node_4, 1.0f);

        var node_5 = new WaypointNode()
        {
            position = new Vector2(-1.0f, -1.0f),
            Id = 8,
        };
        node_5.Init(this._positionProvider);
        node_5.tacticalPointEditorContext = new WaypointEditorTacticalPoint()
        {
            tacticalPointUri = "bbb",
        };
        node_5.LinkWith(nodeBehind, 1.0f);

        var node_6 = new WaypointNode()
        {
            position = new Vector2(-2.0f, 1.0f),
            Id = 9,
        };
        node_6.Init(this._positionProvider);
        node_6.LinkWith(nodeBehind, 1.0f);

        var waypoints = new List<WaypointNode>()
        {
            nodeWithTp, nodePath1, nodePath2, nodeBehind, node_1, node_2, node_3, node_4, node_5, node_6
        };

        // Forty values: four rows of ten, one row per tactical point. In row 3 (node 8), node 9
        // gets only 4: nodes 8 and 9 both call LinkWith on node 3, so only the Bidriectional
        // search crosses from one to the other.
        TacticalPointEditorTest.FillAndCheckTacticalPointsAccessiblity(waypoints, this._pathfinder,
            null, new int[40]
            {
                // tp 0
                0, 7, 0, 5, 0, 0, 0, 0, 5, 5,
                // tp 1
                5, 0, 7, 0, 6, 6, 6, 6, 0, 0,
                // tp 2
                5, 0, 5, 0, 5, 5, 5, 7, 0, 0,
                // tp 3
                0, 6, 0, 6, 0, 0, 0, 0, 7, 4
            });

        var checkPaths = new List<int[][]>();
        var checkDistances = new List<float[]>();

        // 0
        checkPaths.Add(new int[][]
        {
            null,
            new int[2] { 0, 2 },
            new int[5] { 0, 2, 4, 5, 7 },
            null,
        });
        checkDistances.Add(new float[4]
        {
            float.MaxValue,
            1f,
            3f + Mathf.Sqrt(5.0f),
            float.MaxValue
        });

        // 1
        checkPaths.Add(new int[][]
        {
            new int[1] { 1 },
            null,
            null,
            new int[3] { 1, 3, 8 },
        });
        // Node 1 reaches node 8 through node 3: sqrt(2) from (1,0) to (0,-1), then 1 to (-1,-1).
        checkDistances.Add(new float[4]
        {
            0,
            float.MaxValue,
            float.MaxValue,
            Mathf.Sqrt(2.0f) + 1f,
        });

        // 2
        checkPaths.Add(new int[][]
        {
            null,
            new int[1] { 2 },
            new int[4] { 2, 4, 5, 7 },
            null,
        });
        checkDistances.Add(new float[4]
        {
            float.MaxValue,
            0,
            2f + Mathf.Sqrt(5.0f),
            float.MaxValue
        });

        // 3
        checkPaths.Add(new int[][]
        {
            new int[2] { 3, 1 },
            null,
            null,
            new int[2] { 3, 8 },
        });
        // Node 3 is one unit from node 8, so [3, 8] costs 1.
        checkDistances.Add(new float[4]
        {
            Mathf.Sqrt(2.0f),
            float.MaxValue,
            float.MaxValue,
            1f,
        });

        // 4
        checkPaths.Add(new int[][]
        {
            null,
            new int[2] { 4, 2 },
            new int[3] { 4, 5, 7 },
            null,
        });
        // Node 4 is no longer a tactical point here, so its row has no zero-length entry; the
        // values match its ComplexPointAccessiblityTest paths.
        checkDistances.Add(new float[4]
        {
            float.MaxValue,
            Mathf.Sqrt(5.0f),
            2f,
            float.MaxValue
        });

        // 5
        checkPaths.Add(new int[][]
        {
            null,
            new int[3] { 5, 4, 2 },
            new int[2] { 5, 7 },
            null,
        });
        checkDistances.Add(new float[4]
        {
            float.MaxValue,
            Mathf.Sqrt(5.0f) + 1f,
            1f,
            float.MaxValue,
        });

        // 6
        checkPaths.Add(new int[][]
        {
            null,
            new int[3] { 6, 4, 2 },
            new int[2] { 6, 7 },
            null,
        });
        // Node 6 goes straight to node 7 at sqrt(2) rather than through node 4 and node 5, which
        // would cost 2 + 1 + 1.
        checkDistances.Add(new float[4]
        {
            float.MaxValue,
            2f + Mathf.Sqrt(5.0f),
            Mathf.Sqrt(2.0f),
            float.MaxValue,
        });

        // 7
        checkPaths.Add(new int[][]
        {
            null,
            new int[4] { 7, 5, 4, 2 },
            new int[1] { 7 },
            null,
        });
        checkDistances.Add(new float[4]
        {
            float.MaxValue,
            2f + Mathf.Sqrt(5.0f),
            0,
            float.MaxValue,
        });

        // 8
        checkPaths.Add(new int[][]
        {
            new int[3] { 8, 3, 1 },
            null,
            null,
            new int[1] { 8 },
        });
        // Node 8 is itself point index 3, so it has the path [8] at distance 0.
        checkDistances.Add(new float[4]
        {
            Mathf.Sqrt(2.0f) + 1f,
            float.MaxValue,
            float.MaxValue,
            0,
        });

        // 9
        checkPaths.Add(new int[][]
        {
            new int[3] { 9, 3, 1 },
            null,
            null,
            new int[3] { 9, 3, 8 },
        });
        // Node 9 reaches both points of its component through node 3: sqrt(8) to get there, then
        // sqrt(2) to node 1 or 1 to node 8.
        checkDistances.Add(new float[4]
        {
            Mathf.Sqrt(2.0f) + Mathf.Sqrt(8.0f),
            float.MaxValue,
            float.MaxValue,
            Mathf.Sqrt(8.0f) + 1f,
        });

        TacticalPointEditorTest.FillAndCheckAccessibleTacticalPointsForWaypointNodes(waypoints, this._pathfinder,
            checkPaths, checkDistances);
    }

    // against performance problems
    [Test]
    public void MiniGamePointsAccessibilityTest()
    {
        // The pool is initialised before the model is built, because the per-node checks below
        // compare WalkableNodesPool counts.
        WalkableNodesPool.Init(100);

        // The loaded model's tactical point items and nodes already carry filled accessibility
        // data, which the assertions below require. That data serves as the expected values for
        // fresh fills.
        var miniGame = MiniGame.Factory.Instance.CreateModelFromUri(TacticalPointEditorTest.MiniGameContextUri);
        miniGame.GenerateMiniGameObjectsScheme(0);
        miniGame.Direction = Vector3.forward;

        var tacticalPoints = miniGame.TacticalPointItems;
        // Copied into a List because the checkers take List<WaypointNode>.
        var allNodes = new List<WaypointNode>(miniGame.AllNodes);
        var allNodesCount = allNodes.Count;
        // Reused for every point; each Array.Copy overwrites all allNodesCount entries, so nothing
        // carries over from the previous point.
        var tempAllNodesAccessibility = new int[allNodesCount];
        
        // collect paths from tacticla points and acsessibility uris
        for (int i = 0, n = tacticalPoints.Length; i < n; ++i)
        {
            var tp = tacticalPoints[i];
            // nodeMiniGameId is used as an index into AllNodes.
            var nodeAccessibilityFromTacticalPoint = allNodes[tp.nodeMiniGameId];
            // NUnit compares the two arrays element by element, so the item's data must match what
            // the node's editor context holds.
            Assert.AreEqual(tp.accessbility, nodeAccessibilityFromTacticalPoint.tacticalPointEditorContext.accessibility);
            Assert.IsTrue(tp.accessbility != null);
            Assert.AreEqual(tp.accessbility.Length, allNodesCount);
            System.Array.Copy(tp.accessbility, tempAllNodesAccessibility, allNodesCount);

            // Clearing the field meets the checker's null precondition and forces a real refill,
            // which must reproduce the copied values exactly; the pool-size check is off for these
            // calls.
            nodeAccessibilityFromTacticalPoint.tacticalPointEditorContext.accessibility = null;
            TacticalPointEditorTest.FillAndCheckTacticalPointAccessiblity(nodeAccessibilityFromTacticalPoint, allNodes,
                this._pathfinder, null, false, true, tempAllNodesAccessibility, 7);
        }

        // One holder reused across nodes; MakeArraysOutOfTacticalPointAccessiblityData replaces
        // both of its arrays on each call.
        var tempAccessibility = new TempAccessibilityData();

        // collect tacticla points accessibility from all nodes
        for (int i = 0, n = allNodes.Count; i < n; ++i)
        {
            var nodeTpPaths = allNodes[i];
            var nodeTpPathsAccessibilityData = nodeTpPaths.tacticalPointsAccessibility;
            this.MakeArraysOutOfTacticalPointAccessiblityData(nodeTpPathsAccessibilityData, ref tempAccessibility);
            // Cleared so that the null precondition holds and the data is recomputed; the refill
            // is compared against the stored values scaled by gridScale 20.
            nodeTpPaths.tacticalPointsAccessibility = null;

            TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodeTpPaths, allNodes, this._pathfinder,
                tempAccessibility.paths, tempAccessibility.distances, true, true, true, 20f);

            // Puts the loaded array back, so that after the loop each node holds its original data
            // and not the refilled one.
            nodeTpPaths.tacticalPointsAccessibility = nodeTpPathsAccessibilityData;
        }

        WalkableNodesPool.Free(10);
    }

    /// <summary>
    /// One node's stored per-point data split into the two parallel arrays the per-node checker
    /// takes: paths[i] and distances[i] belong to tactical point i.
    /// </summary>
    private class TempAccessibilityData
    {
        public int[][] paths;

        public float[] distances;
    }

    /// <summary>
    /// data must be non-null, since its Length is read first. Both output arrays are created fresh
    /// with data.Length entries, replacing whatever outData held.
    /// </summary>
    private void MakeArraysOutOfTacticalPointAccessiblityData(WaypointNode.TacticalPointAccessibilityData[] data, ref TempAccessibilityData outData)
    {
        var pointsCount = data.Length;
        outData.paths = new int[pointsCount][];
        outData.distances = new float[pointsCount];
        for (int i = 0; i < pointsCount; ++i)
        {
            var oneTpAccesiblity = data[i];
            // An empty stored path becomes null, because the checker accepts a null expectation
            // only where GetPathToTacticalPoint returns null; a null stored path stays null.
            outData.paths[i] = oneTpAccesiblity.tacticalPointPath != null && oneTpAccesiblity.tacticalPointPath.Length == 0 ?
                null : oneTpAccesiblity.tacticalPointPath;
            outData.distances[i] = oneTpAccesiblity.tacticalPointDistance;
        }
    }

    // check assessibility analysis for all waypoints
    private static void FillAndCheckTacticalPointsAccessiblity(List<WaypointNode> waypoints, NodesPathfinder pathfinder,
        bool[] accesibilityCheck, int[] accesibilityCheckInt = null)
    {
        // The pool snapshot here is always asserted; there is no flag to skip it.
        var free = WalkableNodesPool.AvailableItemsCount;

        // One call fills accessibility for every tactical point in the list before any checks run.
        TacticalPointEditorHelpers.ParseAndFillAccessibleWaypointsForTacticalPoints(waypoints, pathfinder);

        // Counts tactical points seen so far, so it is 0 for the first one in list order and
        // selects that point's row of the flat expectation array.
        int tpIdx = -1;
        for (int i = 0, n = waypoints.Count; i < n; ++i)
        {
            var point = waypoints[i];
            if (TacticalPointEditorHelpers.IsTacticalPointAvailable(point.tacticalPointEditorContext))
            {
                tpIdx++;
                var accessiblity = point.tacticalPointEditorContext.accessibility;
                Assert.IsTrue(accessiblity != null);
                Assert.AreEqual(accessiblity.Length, waypoints.Count);
                for (int j = 0, m = accessiblity.Length; j < m; ++j)
                {
                    if (accesibilityCheck != null)
                    {
                        // Row tpIdx of width m: with 4 waypoints, point 1 and node 3 read entry 4
                        // * 1 + 3 = 7.
                        if (accesibilityCheck[m * tpIdx + j])
                        {
                            Assert.IsTrue(accessiblity[j] > 0);
                        }
                        else
                        {
                            Assert.IsTrue(accessiblity[j] == 0);
                        }
                    }
                    else
                    {
                        Assert.AreEqual(accesibilityCheckInt[m * tpIdx + j], accessiblity[j]);
                    }
                }
            }
        }

        Assert.AreEqual(free, WalkableNodesPool.AvailableItemsCount);
    }

    // check assessibility analysis for all waypoints
    private static void FillAndCheckAccessibleTacticalPointsForWaypointNodes(List<WaypointNode> nodes, NodesPathfinder pathfinder,
        List<int[][]> pathsCheck, List<float[]> distancesCheck)
    {
        var free = WalkableNodesPool.AvailableItemsCount;

        // Fills per-point data for all nodes in one call; the checks below run with
        // fillAccessibility off and a null pathfinder, so they only read.
        TacticalPointEditorHelpers.ParseAndFillAccessibleTacticalPointsForWaypointNodes(nodes, pathfinder);
        for (int i = 0, n = nodes.Count; i < n; ++i)
        {
            // checkAccessibilityNull is off because the batch call has already set the field; node
            // i is checked against pathsCheck[i] and distancesCheck[i].
            TacticalPointEditorTest.FillAndCheckWaypointNodeAccessiblityToTacticalPoints(nodes[i], nodes, null,
                pathsCheck[i], distancesCheck[i], true, false, false, 1f);
        }

        // Compared across the whole batch fill, so the batch helper must return every pool item it
        // takes.
        Assert.AreEqual(free, WalkableNodesPool.AvailableItemsCount);
    }
}
