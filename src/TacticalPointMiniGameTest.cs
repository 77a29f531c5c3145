/*
 * Exercises how a mini game spawns tactical points from its waypoint nodes and registers them with
 * TacticalPointManager under parent id -1. Each scenario first clears parent -1 and runs Update.
 * It then builds or loads a MiniGameContext, creates the mini game through its factory, sets
 * Position and Direction, and calls GenerateMiniGameObjectsScheme before CreateMiniGameObjects.
 * The checks match each TacticalPointItem against its node, the manager's entity list and an
 * expected position, facing and railroad direction, then pass the point to TacticalPointBasicTest
 * and TacticalPointShelterTest. The static contexts and their base angles are reloaded in
 * SetupTest before every test.
 */
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

[TestFixture]
public class TacticalPointMiniGameTest : BaseTest
{
    /// <summary>
    /// Resource URIs resolved through the factories' GetContextFromUri; the shelter test fixture
    /// reads ShelterTacticalPointContextUri from here as well.
    /// </summary>
    public const string BaseTacticalPointContextUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest";
    public const string ShelterTacticalPointContextUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest";
    public const string ShelterTacticalPointMixedSlotContextUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTestMixedSlot";
    public const string ShelterTacticalPoint2SlotsContextUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContext2SlotsUnitTest";
    public const string MiniGameContextUri = "Database/System/TacticalPoints/Model/UnitTestContexts/MiniGameContextUnitTest";

    /// <summary>
    /// Reference contexts for the two nodes built by CheckCreateMinigameAndInitTacticalPoints: the
    /// first is compared with node 1's point, the second with node 2's shelter point.
    /// </summary>
    private static TacticalPointContext _firstTacticalPointContext = null;
    private static TacticalPointContext _secondTacticalPointContext;

    /// <summary>
    /// Base angles of those contexts, cached so the expected facing of each spawned point can be
    /// computed as context angle plus node angle.
    /// </summary>
    private static float contextAngle1;
    private static float contextAngle2;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        // Reloaded for every test so a test that changes the context object cannot leak into the
        // next one.
        _firstTacticalPointContext =
            BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>.Instance.GetContextFromUri(BaseTacticalPointContextUri);
        contextAngle1 = _firstTacticalPointContext.angle;
        _secondTacticalPointContext = BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>.Instance.GetContextFromUri(ShelterTacticalPointContextUri);
        contextAngle2 = _secondTacticalPointContext.angle;
    }

    /// <summary>
    /// Builds a fixed two-node mini game and checks the points it spawns; null or short angle,
    /// offset and position arrays fall back to 0 or zero vectors for the missing node.
    /// </summary>
    private static void CheckCreateMinigameAndInitTacticalPoints(Vector3 miniGamePosition, Vector3 miniGameDirection, Vector3 railroadPosition, Vector2[] nodesPosition, float[] tacticalPointsAngles = null, Vector3[] tacticalPointsOffsets = null)
    {
        // Update is run so the removal is applied before the zero-count assertion further down;
        // DestructionByHpTest shows a destroyed point stays in the manager until Update runs.
        TacticalPointManager.instance.RemoveForParent(-1);
        TacticalPointManager.instance.Update();

        // Always two entries, one per node; for example tacticalPointsAngles = {45} gives angles =
        // {45, 0}.
        float[] angles = new float[] { tacticalPointsAngles != null && tacticalPointsAngles.Length > 0 ? tacticalPointsAngles[0] : 0, tacticalPointsAngles != null && tacticalPointsAngles.Length > 1 ? tacticalPointsAngles[1] : 0 };
        Vector3[] offsets = new Vector3[] { tacticalPointsOffsets != null && tacticalPointsOffsets.Length > 0 ? tacticalPointsOffsets[0] : Vector3.zero, tacticalPointsOffsets != null && tacticalPointsOffsets.Length > 1 ? tacticalPointsOffsets[1] : Vector3.zero };
        // Node positions are 2D coordinates local to the mini game; WorldPos later maps them into
        // world space.
        Vector2 nodePosition = nodesPosition != null && nodesPosition.Length > 0 ? nodesPosition[0] : Vector2.zero;
        // Node 1 uses the base context with accessibility {Nowhere, ForPlayer}, while node 2 uses
        // the shelter context with the pair reversed, so the equality check at the item loop
        // covers both orders.
        WaypointNode node1 = new WaypointNode()
        {
            tacticalPointEditorContext = new WaypointEditorTacticalPoint()
            {
                tacticalPointUri = TacticalPointMiniGameTest.BaseTacticalPointContextUri,
                angle = angles[0],
                offset = offsets[0],
                accessibility = new int[2] { (int)EPointAccessibility.Nowhere, (int)EPointAccessibility.ForPlayer
                }
            },
            position = nodePosition
        };

        nodePosition = nodesPosition != null && nodesPosition.Length > 1 ? nodesPosition[1] : Vector2.zero;
        WaypointNode node2 = new WaypointNode()
        {
            tacticalPointEditorContext = new WaypointEditorTacticalPoint()
            {
                tacticalPointUri = TacticalPointMiniGameTest.ShelterTacticalPointContextUri,
                angle = angles[1],
                offset = offsets[1],
                accessibility = new int[2] { (int)EPointAccessibility.ForPlayer, (int)EPointAccessibility.Nowhere }
            },
            position = nodePosition
        };

        node1.LinkWith(node2, 1);

        MiniGameContext miniGameContext = new MiniGameContext()
        {
            allNodes = new List<WaypointNode>() { node1, node2 }
        };

        // Precondition: no points may remain under parent -1, otherwise the entity-count checks
        // below would include leftovers.
        Assert.AreEqual((float)TacticalPointManager.instance.GetCountForParent(-1), 0);
        MiniGame miniGame = BaseFactory<MiniGame, MiniGameView, MiniGameController, MiniGameContext, MiniGameHolder, MiniGame.Factory>.Instance.CreateModel(miniGameContext);
        miniGame.Position = miniGamePosition;
        miniGame.Direction = miniGameDirection;
        // The scheme must be generated before CreateMiniGameObjects, which then fills
        // TacticalPointItems and spawns the points into the manager.
        miniGame.GenerateMiniGameObjectsScheme();
        miniGame.CreateMiniGameObjects();

        TacticalPointItem[] tacticalPointItems = miniGame.TacticalPointItems;
        List<WaypointNode> itemsNodes = miniGameContext.allNodes;
        List<TacticalPoint> spawnedPoints = TacticalPointManager.instance.Entities();

        // Every node here carries a tactical point, so items, nodes and manager entities must all
        // have the same count.
        Assert.AreEqual((float)tacticalPointItems.Length, (float)itemsNodes.Count);
        Assert.AreEqual((float)tacticalPointItems.Length, (float)TacticalPointManager.instance.Entities().Count);

        // Items, nodes and manager entities are expected to line up by index, which ties spawn
        // order to node order.
        for (int i = 0, loopTo = tacticalPointItems.Length; i < loopTo; i++)
        {
            TacticalPointItem item = tacticalPointItems[i];
            WaypointNode itemNode = itemsNodes[i];
            WaypointEditorTacticalPoint contextTacticalPointPrefab = itemNode.tacticalPointEditorContext;
            Assert.IsTrue(item.node == itemNode);
            Assert.IsTrue(item.accessbility == contextTacticalPointPrefab.accessibility);
            Assert.IsTrue(item.point == spawnedPoints[i]);
            // ParentNodeId must equal the node Id; later it is used directly as an index into
            // allNodes, so node Ids must also match list positions.
            Assert.AreEqual((float)item.point.ParentNodeId, (float)itemNode.Id);

            TacticalPoint spawnedTacticalPoint = item.point;

            // Every slot of the point is expected to carry the parent node's Id as its own Id.
            for (int j = 0, loopTo1 = spawnedTacticalPoint.SlotsCount; j < loopTo1; j++)
            {
                Assert.AreEqual((float)spawnedTacticalPoint.GetSlot(j).Id, (float)spawnedTacticalPoint.ParentNodeId);
            }
        }

        // Expected facing: Vector3.forward rotated in the horizontal plane by the context angle
        // plus the node angle, passed through AngleIn360 before rotating.
        Vector3 rotatedContextPosition = Vector3.forward;
        TacticalPoint.Rotate3DPointIn2D(ref rotatedContextPosition, MathHelper.AngleIn360(contextAngle1 + angles[0]));

        TacticalPoint tpShootingPoint = spawnedPoints[0];
        Assert.IsTrue(tpShootingPoint.Id >= 0);
        // Falls back to the world position of local (0, 0) when no node positions were given,
        // matching the default used for the node itself.
        Vector3 nodeWorldPosition = nodesPosition != null && nodesPosition.Length > 0 ? miniGame.WorldPos(nodesPosition[0]) : miniGame.WorldPos(Vector2.zero);
        // Expected values in order: world position shifted by the node offset, normalized facing,
        // and the railroad direction as computed by the mini game for that position.
        Vector3[] exceptedValues = new Vector3[3] { nodeWorldPosition + offsets[0], rotatedContextPosition.normalized, miniGame.DirectionToRailroadByNodePosition(ref nodeWorldPosition)
        };

        // Both nodes' points must now be registered under parent -1.
        Assert.AreEqual((float)TacticalPointManager.instance.GetCountForParent(-1), 2);
        // The flag is true for this point and false for the shelter point below; the from-context
        // helper likewise passes false only for points with a shelter extension.
        TacticalPointBasicTest.CheckCorrectCreation(tpShootingPoint, TacticalPointMiniGameTest._firstTacticalPointContext, true, exceptedValues, itemsNodes[tpShootingPoint.ParentNodeId]);

        TacticalPoint tpShelter = spawnedPoints[1];
        Assert.IsTrue(tpShelter.Id >= 0);

        rotatedContextPosition = Vector3.forward;
        TacticalPoint.Rotate3DPointIn2D(ref rotatedContextPosition, MathHelper.AngleIn360(contextAngle2 + angles[1]));
        nodeWorldPosition = nodesPosition != null && nodesPosition.Length > 1 ? miniGame.WorldPos(nodesPosition[1]) : miniGame.WorldPos(Vector2.zero);
        exceptedValues = new Vector3[3]
        {
            nodeWorldPosition + offsets[1],
            rotatedContextPosition.normalized,
            miniGame.DirectionToRailroadByNodePosition(ref nodeWorldPosition)
        };
        // The shelter point is checked without a node argument and then gets the shelter-specific
        // checks.
        TacticalPointBasicTest.CheckCorrectCreation(tpShelter, TacticalPointMiniGameTest._secondTacticalPointContext, false, exceptedValues);
        TacticalPointShelterTest.CheckShelterPointCreation(tpShelter, TacticalPointMiniGameTest._secondTacticalPointContext);
    }

    [Test]
    public void CreationInMiniGameTest()
    {
        // Scenarios vary mini game position and direction; null node positions put both nodes at
        // local (0, 0).
        CheckCreateMinigameAndInitTacticalPoints(Vector3.zero, Vector3.right, new Vector3(0, 0, 1), null);
        CheckCreateMinigameAndInitTacticalPoints(Vector3.zero, Vector3.right, new Vector3(0, 0, -1), null);
        Vector3 miniGamePosition = new Vector3(-5, 2, 14);
        Vector3 railroadPosition = miniGamePosition + new Vector3(0, 0, 2);
        CheckCreateMinigameAndInitTacticalPoints(miniGamePosition, Vector3.right, railroadPosition, null);
        railroadPosition = miniGamePosition - new Vector3(0, 0, 2);
        CheckCreateMinigameAndInitTacticalPoints(miniGamePosition, Vector3.right, railroadPosition, null);
        miniGamePosition = new Vector3(5, 2, -14);
        railroadPosition = miniGamePosition + new Vector3(2, 0, 0);
        CheckCreateMinigameAndInitTacticalPoints(miniGamePosition, new Vector3(0.5f, 0, -0.5f), railroadPosition, null);
        railroadPosition = miniGamePosition - new Vector3(2, 0, 0);
        CheckCreateMinigameAndInitTacticalPoints(miniGamePosition, new Vector3(0.5f, 0, -0.5f), railroadPosition, null);
        miniGamePosition = new Vector3(0.5f, 2, 140);
        railroadPosition = miniGamePosition + new Vector3(0, 0, 2);
        // Vector3 literals convert implicitly to Vector2 in Unity, dropping z, which is 0 here
        // anyway.
        CheckCreateMinigameAndInitTacticalPoints(miniGamePosition, new Vector3(-0.5f, 0, 0.5f), railroadPosition, new Vector2[] { new Vector3(10, 15), new Vector3(-5, -10) });
        railroadPosition = miniGamePosition - new Vector3(0, 0, 2);
        CheckCreateMinigameAndInitTacticalPoints(miniGamePosition, new Vector3(-0.5f, 0, 0.5f), railroadPosition, new Vector2[] { new Vector3(10, 15), new Vector3(-5, -10) });
    }

    [Test]
    public void CreationInMiniGameFromPrefabTest()
    {
        // One context object is loaded once and reused for all eight creations, so each creation
        // must leave it usable for the next.
        MiniGameContext context = BaseFactory<MiniGame, MiniGameView, MiniGameController, MiniGameContext, MiniGameHolder, MiniGame.Factory>.Instance.GetContextFromUri(MiniGameContextUri);

        CheckMiniGameWithTacticalPointsCreationFromContext(context, Vector3.zero, Vector3.right, new Vector3(0, 0, 1));
        CheckMiniGameWithTacticalPointsCreationFromContext(context, Vector3.zero, Vector3.right, new Vector3(0, 0, -1));
        Vector3 miniGamePosition = new Vector3(-5, 2, 14);
        Vector3 railroadPosition = miniGamePosition + new Vector3(0, 0, 2);
        CheckMiniGameWithTacticalPointsCreationFromContext(context, miniGamePosition, Vector3.right, railroadPosition);
        railroadPosition = miniGamePosition - new Vector3(0, 0, 2);
        CheckMiniGameWithTacticalPointsCreationFromContext(context, miniGamePosition, Vector3.right, railroadPosition);
        miniGamePosition = new Vector3(5, 2, -14);
        railroadPosition = miniGamePosition + new Vector3(2, 0, 0);
        CheckMiniGameWithTacticalPointsCreationFromContext(context, miniGamePosition, new Vector3(0.5f, 0, -0.5f), railroadPosition);
        railroadPosition = miniGamePosition - new Vector3(2, 0, 0);
        CheckMiniGameWithTacticalPointsCreationFromContext(context, miniGamePosition, new Vector3(0.5f, 0, -0.5f), railroadPosition);
        miniGamePosition = new Vector3(0.5f, 2, 140);
        railroadPosition = miniGamePosition + new Vector3(0, 0, 2);
        CheckMiniGameWithTacticalPointsCreationFromContext(context, miniGamePosition, new Vector3(-0.5f, 0, 0.5f), railroadPosition);
        railroadPosition = miniGamePosition - new Vector3(0, 0, 2);
        CheckMiniGameWithTacticalPointsCreationFromContext(context, miniGamePosition, new Vector3(-0.5f, 0, -0.5f), railroadPosition);
    }

    /// <summary>
    /// Like the two-node helper, but every expected value is taken from the loaded context's nodes
    /// and each node's own tactical point context.
    /// </summary>
    private static void CheckMiniGameWithTacticalPointsCreationFromContext(MiniGameContext context, Vector3 miniGamePosition, Vector3 miniGameDirection, Vector3 railroadPosition)
    {
        TacticalPointManager.instance.RemoveForParent(-1);
        TacticalPointManager.instance.Update();
        Assert.AreEqual((float)TacticalPointManager.instance.GetCountForParent(-1), 0);
        MiniGame miniGame = BaseFactory<MiniGame, MiniGameView, MiniGameController, MiniGameContext, MiniGameHolder, MiniGame.Factory>.Instance.CreateModel(context);
        miniGame.Position = miniGamePosition;
        miniGame.Direction = miniGameDirection;
        miniGame.GenerateMiniGameObjectsScheme();
        miniGame.CreateMiniGameObjects();

        TacticalPointItem[] tacticalPointItems = miniGame.TacticalPointItems;
        List<WaypointNode> itemsNodes = context.allNodes;
        List<TacticalPoint> spawnedPoints = TacticalPointManager.instance.Entities();

        // Nodes in a loaded context may have no tactical point, so there can be fewer items than
        // nodes.
        Assert.IsTrue(tacticalPointItems.Length <= itemsNodes.Count);
        Assert.AreEqual((float)tacticalPointItems.Length, (float)TacticalPointManager.instance.Entities().Count);
        // All spawned points must be parented under -1, so the parent count equals the item count.
        Assert.AreEqual((float)TacticalPointManager.instance.GetCountForParent(-1), (float)tacticalPointItems.Length);

        for (int i = 0, loopTo = tacticalPointItems.Length; i < loopTo; i++)
        {
            TacticalPointItem item = tacticalPointItems[i];
            // Items are matched to nodes through nodeMiniGameId instead of their array index,
            // since nodes without points are skipped.
            WaypointNode itemNode = itemsNodes[item.nodeMiniGameId];
            WaypointEditorTacticalPoint contextTacticalPointPrefab = itemNode.tacticalPointEditorContext;
            TacticalPoint spawnedPoint = item.point;
            Assert.IsTrue(item.node == itemNode);
            Assert.IsTrue(item.accessbility == contextTacticalPointPrefab.accessibility);
            Assert.IsTrue(item.point == spawnedPoints[i]);

            Vector3 rotatedContextPosition = Vector3.forward;
            // The node names its tactical point context by URI; that context's base angle is added
            // to the node angle for the expected facing.
            TacticalPointContext context1 =
                BaseFactory<TacticalPoint, TacticalPointView, TacticalPointController, TacticalPointContext, TacticalPointContextHolder, TacticalPoint.Factory>.Instance.GetContextFromUri(contextTacticalPointPrefab.tacticalPointUri);
            TacticalPoint.Rotate3DPointIn2D(ref rotatedContextPosition, MathHelper.AngleIn360(contextTacticalPointPrefab.angle + context1.angle));

            // The node supplies its own world position here, unlike the two-node helper, which
            // maps positions through WorldPos.
            Vector3 nodeWorldPosition = item.node.GetWorldPosition();
            Vector3[] exceptedValues = new Vector3[3]
            {
                nodeWorldPosition + contextTacticalPointPrefab.offset,
                rotatedContextPosition.normalized,
                miniGame.DirectionToRailroadByNodePosition(ref nodeWorldPosition)
            };
            // Shelter points are checked with the flag false and then get the shelter-specific
            // checks; all others use true.
            bool hasShelterExtension = spawnedPoint.LogicExtension is ShelterExtensionLogic;
            TacticalPointBasicTest.CheckCorrectCreation(spawnedPoint, context1, !hasShelterExtension, exceptedValues, itemsNodes[spawnedPoint.ParentNodeId]);
            if (hasShelterExtension)
                TacticalPointShelterTest.CheckShelterPointCreation(spawnedPoint, context1);

            Assert.IsTrue(spawnedPoint.Id >= 0);
        }
    }

    [Test]
    public void DestructionByHpTest()
    {
        TacticalPointManager.instance.RemoveForParent(-1);
        TacticalPointManager.instance.Update();
        Assert.AreEqual((float)TacticalPointManager.instance.GetCountForParent(-1), 0);

        CheckCreateMinigameAndInitTacticalPoints(Vector3.zero, Vector3.right, new Vector3(0, 0, 1), null);
        Assert.AreEqual((float)TacticalPointManager.instance.GetCountForParent(-1), 2);

        // Relies on the first spawned point receiving Id 0 after the manager was cleared.
        TacticalPoint spawnedPoint = TacticalPointManager.instance.GetById(0);

        Assert.IsTrue(spawnedPoint != null && spawnedPoint.Hp > 0);

        // Set explicitly before damaging so that damage can bring Hp down.
        spawnedPoint.Destructible = true;
        // Dealing Hp + 1 guarantees the damage exceeds the remaining hit points; for example, 100
        // Hp takes 101 damage.
        spawnedPoint.AcceptDamage(spawnedPoint.Hp + 1, false, new Vector3());

        Assert.IsTrue(spawnedPoint.Hp <= 0);
        // A point at zero Hp stays registered until the manager updates.
        Assert.AreEqual(TacticalPointManager.instance.GetById(0), spawnedPoint);

        // The update removes the dead point, leaving only the second of the two spawned points
        // under parent -1.
        TacticalPointManager.instance.Update(1);

        Assert.IsTrue(TacticalPointManager.instance.GetById(0) == null);
        Assert.AreEqual((float)TacticalPointManager.instance.GetCountForParent(-1), 1);
    }

    [Test]
    public void MiniGameDirectionToRailroadTest()
    {
        CheckMiniGameDirectionToRailroad(Vector3.zero, Vector3.right, new Vector3(0, 0, 1));
        CheckMiniGameDirectionToRailroad(Vector3.zero, Vector3.right, new Vector3(0, 0, -1));
        Vector3 miniGamePosition = new Vector3(-5, 2, 14);
        Vector3 railroadPosition = miniGamePosition + new Vector3(0, 0, 2);
        CheckMiniGameDirectionToRailroad(miniGamePosition, Vector3.right, railroadPosition);
        railroadPosition = miniGamePosition - new Vector3(0, 0, 2);
        CheckMiniGameDirectionToRailroad(miniGamePosition, Vector3.right, railroadPosition);
        miniGamePosition = new Vector3(5, 2, -14);
        railroadPosition = miniGamePosition + new Vector3(2, 0, 0);
        CheckMiniGameDirectionToRailroad(miniGamePosition, new Vector3(0.5f, 0, -0.5f), railroadPosition);
        railroadPosition = miniGamePosition - new Vector3(2, 0, 0);
        CheckMiniGameDirectionToRailroad(miniGamePosition, new Vector3(0.5f, 0, -0.5f), railroadPosition);
        miniGamePosition = new Vector3(0.5f, 2, 140);
        railroadPosition = miniGamePosition + new Vector3(0, 0, 2);
        CheckMiniGameDirectionToRailroad(new Vector3(0.5f, 2, 140), new Vector3(-0.5f, 0, 0.5f), railroadPosition);
        railroadPosition = miniGamePosition - new Vector3(0, 0, 2);
        CheckMiniGameDirectionToRailroad(new Vector3(0.5f, 2, 140), new Vector3(-0.5f, 0, 0.5f), railroadPosition);
    }

    /// <summary>
    /// Builds a one-node mini game and checks that DirectionToRailroadByNodePosition points along
    /// the horizontal perpendicular of the mini game direction, on the side chosen by where the
    /// mini game sits relative to the node.
    /// </summary>
    private static void CheckMiniGameDirectionToRailroad(Vector3 position, Vector3 direction, Vector3 railroadPosition)
    {
        TacticalPointManager.instance.RemoveForParent(-1);
        TacticalPointManager.instance.Update();

        Vector2 nodePosition = Vector2.zero;
        WaypointNode node1 = new WaypointNode()
        {
            tacticalPointEditorContext = new WaypointEditorTacticalPoint()
            {
                tacticalPointUri = TacticalPointMiniGameTest.BaseTacticalPointContextUri,
            },
            position = nodePosition
        };

        MiniGameContext miniGameContext = new MiniGameContext()
        {
            allNodes = new List<WaypointNode>() { node1 }
        };

        MiniGame miniGame = BaseFactory<MiniGame, MiniGameView, MiniGameController, MiniGameContext, MiniGameHolder, MiniGame.Factory>.Instance.CreateModel(miniGameContext);
        miniGame.Position = position;
        miniGame.Direction = direction;
        miniGame.GenerateMiniGameObjectsScheme();
        miniGame.CreateMiniGameObjects();

        for (int i = 0, loopTo = miniGame.GetWaypointNodesCount(); i < loopTo; i++)
        {
            WaypointNode node = miniGame.GetWaypointNode(i);
            Vector3 nodeWorldPosition1 = node.GetWorldPosition();
            Vector3 nodeWorldPosition = nodeWorldPosition1;
            // Unit vector from the node back to the mini game position; when both coincide it is
            // the zero vector, so the dot below is 0 and no flip happens.
            Vector3 deltaPos = (position - nodeWorldPosition).normalized;
            // Perpendicular of direction in the XZ plane, keeping y; for direction (1, 0, 0) this
            // gives (0, 0, -1), and for (0.5, 0, -0.5) it gives (-0.5, 0, -0.5).
            Vector3 excepteRailroadDirection = new Vector3(direction.z, direction.y, -direction.x);
            // Flips to the opposite perpendicular when the first one points away from the mini
            // game, i.e. has a negative dot with deltaPos.
            if (Vector3.Dot(excepteRailroadDirection, deltaPos) < 0)
                excepteRailroadDirection = new Vector3(-direction.z, direction.y, direction.x);

            Vector3 result = miniGame.DirectionToRailroadByNodePosition(ref nodeWorldPosition);
            // A dot product equal to the product of the magnitudes means the two vectors are
            // parallel and point the same way; Mathf.Approximately absorbs float error.
            float modul = excepteRailroadDirection.magnitude * result.magnitude;
            Assert.IsTrue(Mathf.Approximately(Vector3.Dot(excepteRailroadDirection, miniGame.DirectionToRailroadByNodePosition(ref nodeWorldPosition)), modul));
        }
    }

    [Test]
    public void MiniGameOuterAngleAndOffsetTest()
    {
        // A fixed seed makes the random positions, directions and offsets identical on every run,
        // so a failure can be reproduced.
        Random.seed = 56758767;
        for (int i = 0; i < 9; i++)
        {
            // i runs from 0 to 8, so angles step from 0 to 360 in 45-degree steps.
            float angle = 45 * i;
            Vector3 position = new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f));
            Vector3 direction = new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f)).normalized;
            Vector3 railroadPosition = new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f));
            Vector2[] nodesPosition = new Vector2[] { new Vector2(Random.Range(-10f, 10f), Random.Range(-10f, 10f)), new Vector2(Random.Range(-10f, 10f), Random.Range(-10f, 10f)) };
            // The second node gets the complementary angle; for example i = 2 gives {90, 270}.
            float[] angles = new float[] { angle, 360 - angle };
            Vector3[] offsets = new Vector3[] { new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f)), new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f)) };
            CheckCreateMinigameAndInitTacticalPoints(position, direction, railroadPosition, nodesPosition, angles, offsets);
        }
    }
}
