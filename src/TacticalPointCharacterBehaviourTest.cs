/*
 * NUnit tests for how planner-driven enemies choose, reach and attach to tactical points on a
 * five-node waypoint graph built beside a test train. SetupTest recreates the static pathfinder
 * and dummy position provider and a fresh enemy before each test. Cases include enemies that never
 * use a point (already attached, no suitable point, rider), choosing the closest point or the one
 * nearest the train, retargeting when the chosen point becomes unavailable, starting mid-segment,
 * and weapon-based point assignment for three shooters. The public static
 * CreateDefaultTrainAndMiniGameWithGraph builds the graph, and it reads _positionProvider, so that
 * field has to be set before it is called.
 */
using System.Collections.Generic;
using GOAP;
using NUnit.Framework;
using UnityEngine;

[TestFixture(TestName = "TacticalPointCharacterBehaviourTest")]
public class TacticalPointCharacterBehaviourTest : BaseTest
{
    /// <summary>
    /// Static because the static graph builder reads the position provider; both fields are
    /// reassigned in every SetupTest.
    /// </summary>
    private static NodesPathfinder _pathfinder;
    private static IWorldPositionProvider _positionProvider;

    private Character _enemy01;

    public TacticalPointCharacterBehaviourTest() { }
    
    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        _pathfinder = new NodesPathfinder();
        _positionProvider = new WalkableNodeTest.DummyPositionProvider();
        // A fresh enemy for each test, so skill levels and attachments do not carry over between
        // tests.
        _enemy01 = TestHelper.CreateEnemyCharacter("Newton", 15, 10, 10, 10);
    }

    [Test]
    public void NoInterationWithTacticalPointAlreadyAttachedTest()
    {
        // The enemy is placed exactly on its start node and attached directly to slot 0 of that
        // node's point; being at the node position keeps it within range, so the attach returns
        // true.
        MiniGame miniGame = CreateDefaultTrainAndMiniGameWithGraph(new[] { _enemy01 }, _pathfinder);
        WaypointNode startNode = miniGame.AllNodes[_enemy01.MiniGameData.CurrentNodeId];
        _enemy01.Position = startNode.GetWorldPosition();
        var result = startNode.TacticalPoint.GetSlot(0).AttachIfInRangeAndAvailable(_enemy01);
        Assert.IsTrue(result);
        _enemy01.EnableTrainEntering = false;
        _enemy01.RifleSkill.SkillLevel = 5;
        Assert.IsNotTrue(_enemy01.IsRider);
        // Update(1, true) forces a planning pass. Because the enemy already holds a point, it must
        // plan a RangeAttack with no movement target.
        Planner.instance.CaptureTrain(_enemy01);
        Planner.instance.Update(1, true);
        Assert.IsTrue(Planner.instance.UnitHasAction(_enemy01, typeof(RangeAttack)));
        Assert.IsTrue(_enemy01.MiniGameData.Target == null);
    }
    
    [Test]
    public void NoInterationWithTacticalPointNotFoundTest()
    {
        CreateDefaultTrainAndMiniGameWithGraph(new[] { _enemy01 }, _pathfinder);
        _enemy01.EnableTrainEntering = false;
        // With only turret skill, no point is taken, and the plan falls back to a RangeAttack with
        // no target.
        _enemy01.TurretSkill.SkillLevel = 5;
        Assert.IsNotTrue(_enemy01.IsRider);
        Planner.instance.CaptureTrain(_enemy01);
        Planner.instance.Update(1, true);
        Assert.IsTrue(Planner.instance.UnitHasAction(_enemy01, typeof(RangeAttack)));
        Assert.IsTrue(_enemy01.MiniGameData.Target == null);
    }

    [Test]
    public void NoInterationWithTacticalPointIsRiderTest()
    {
        CreateDefaultTrainAndMiniGameWithGraph(new[] { _enemy01 }, _pathfinder);
        _enemy01.EnableTrainEntering = false;
        // Setting ParentId makes the enemy a rider, as the next assert confirms, and riders must
        // not seek tactical points.
        _enemy01.ParentId = -101;
        Assert.IsTrue(_enemy01.IsRider);
        Planner.instance.CaptureTrain(_enemy01);
        Planner.instance.Update(1, true);
        Assert.IsTrue(Planner.instance.UnitHasAction(_enemy01, typeof(RangeAttack)));
        Assert.IsTrue(_enemy01.MiniGameData.Target == null);
    }

    [Test]
    public void UseTheClosestTacticalPoint()
    {
        // Test that the point which is on the guests way will be used only efficieted one.
        // Skills are equal with a starter point and from the way one just one point will be used.
        MiniGame miniGame = CreateDefaultTrainAndMiniGameWithGraph(new[] { _enemy01 }, _pathfinder);
        // Starts at node 0 with melee skill and train entering allowed; node 4's point is expected
        // to be the last one the enemy uses.
        WaypointNode startNode = miniGame.AllNodes[0];
        TacticalPoint target = miniGame.AllNodes[4].TacticalPoint;
        _enemy01.MiniGameData.SetCurrentNode(startNode);
        _enemy01.Position = startNode.GetWorldPosition();
        _enemy01.EnableTrainEntering = true;
        _enemy01.MeleeSkill.SkillLevel = 5;
        // This test registers the enemy with the manager instead of calling CaptureTrain, and
        // drives it through TestHelper updates.
        Singleton<CharacterManager>.instance.Add(_enemy01);

        TestHelper.Update(0.1f);
        Assert.IsTrue(Planner.instance.UnitHasAction(_enemy01, typeof (Move)));
        Assert.IsNotNull(_enemy01.Target);
        var tpsVisted = new Dictionary<int, int>();
        // Called on each step; it counts the ticks spent at each tactical point id (-1 means
        // none). It succeeds once two distinct points have been visited and the planner holds a
        // Detach action.
        bool Condition()
        {
            if (_enemy01.TacticalPointId != -1) 
            {
                if (!tpsVisted.ContainsKey(_enemy01.TacticalPointId)) tpsVisted[_enemy01.TacticalPointId] = 0;
                tpsVisted[_enemy01.TacticalPointId]++;
            }
            return tpsVisted.Keys.Count >= 2 && Planner.instance.UnitHasAction(_enemy01, typeof(Detach));
        }
        TestHelper.TimeToReachConditionWithGOAP(Condition);
        // Exactly two points visited, with node 4's point last. The enemy has then detached (both
        // ids back to -1) and waits one frame.
        Assert.AreEqual(tpsVisted.Keys.Count, 2);
        Assert.IsTrue(Planner.instance.UnitHasAction(_enemy01, typeof (WaitOneFrame)));
        Assert.AreEqual(_enemy01.LastTacticalPointId, target.Id);
        Assert.AreEqual(_enemy01.LastSlotId, target.GetSlot(0).SlotId);
        Assert.AreEqual(_enemy01.TacticalPointId, -1);
        Assert.AreEqual(_enemy01.SlotId, -1);
    }

    [Test]
    public void MoveToClosestToTheTrainTacticalPointTest()
    {
        // Test that the node closest to the train will be used in preference.
        // Skills are equal with a spawn shelter point and with train targeting shelter.
        MiniGame miniGame = CreateDefaultTrainAndMiniGameWithGraph(new[] { _enemy01 }, _pathfinder);
        // Starts at node 4 with revolver skill, but the planner must pick node 0's point, which is
        // nearer the train, and reserve it without attaching yet.
        WaypointNode startNode = miniGame.AllNodes[4];
        _enemy01.MiniGameData.SetCurrentNode(startNode);
        _enemy01.Position = startNode.GetWorldPosition();
        _enemy01.EnableTrainEntering = false;
        _enemy01.RevolverSkill.SkillLevel = 5;
        Assert.IsNotTrue(_enemy01.IsRider);
        Planner.instance.CaptureTrain(_enemy01);
        Planner.instance.Update(1, true);
        TacticalPoint target = miniGame.AllNodes[0].TacticalPoint;
        Assert.AreEqual(_enemy01.MiniGameData.TacticalPointId, target.Id);
        Assert.IsTrue(target.IsAttached(_enemy01) == null);
        Assert.IsTrue(Planner.instance.UnitHasAction(_enemy01, typeof(Move)));
        Assert.IsTrue(_enemy01.MiniGameData.Target != null);
        // 100 s of updates are enough to walk from node 4 to node 0 and attach.
        Planner.instance.Update(100);
        Assert.IsTrue(target.IsAttached(_enemy01) != null);
    }

    [Test]
    public void MoveToClosestToTheTrainTacticalPointInterruptedTest()
    {
        // There is better closest point but during the route another closer point become available
        // During the test we check that a worker behaves effectively and change targeting
        MiniGame miniGame = CreateDefaultTrainAndMiniGameWithGraph(new[] { _enemy01 }, _pathfinder);
        WaypointNode startNode = miniGame.AllNodes[4];
        _enemy01.MiniGameData.SetCurrentNode(startNode);
        _enemy01.Position = startNode.GetWorldPosition();
        _enemy01.EnableTrainEntering = false;
        _enemy01.RevolverSkill.SkillLevel = 5;
        Assert.IsNotTrue(_enemy01.IsRider);
        Planner.instance.CaptureTrain(_enemy01);
        Planner.instance.Update(1, true);
        TacticalPoint target = miniGame.AllNodes[0].TacticalPoint;
        Assert.AreEqual(_enemy01.MiniGameData.TacticalPointId, target.Id);
        Assert.IsTrue(target.IsAttached(_enemy01) == null);
        Assert.IsTrue(Planner.instance.UnitHasAction(_enemy01, typeof(Move)));
        Assert.IsTrue(_enemy01.MiniGameData.Target != null);
        // After 1 s of travel, the reservation is freed, node 4's slot is turned off and another
        // character takes node 0's point. After 100 s, the enemy must hold neither point.
        Planner.instance.Update(1);
        target.GetSlot(0).FreeReserved(_enemy01);
        var newTarget = miniGame.AllNodes[4].TacticalPoint;
        var newTargetSlot = newTarget.GetSlot(0);
        newTargetSlot.IsActive = false;
        Assert.IsTrue(target.GetSlot(0).Attach(TestHelper.CreateEnemyCharacter("Kepler", 15, 10, 10, 10)));
        Planner.instance.Update(100);
        Assert.IsTrue(target.IsAttached(_enemy01) == null);
        Assert.IsTrue(newTarget.IsAttached(_enemy01) == null);
    }

    [Test]
    public void MoveToClosestTacticalPointTest()
    {
        MiniGame miniGame = CreateDefaultTrainAndMiniGameWithGraph(new[] { _enemy01 }, _pathfinder);
        // The enemy is put 60% of the way from node 3 to node 4. Its world position is lerped by
        // the same 0.6 so it matches PassedSegmentPart; for nodes at x=0 and x=10, it sits at x=6.
        WaypointNode startNode = miniGame.AllNodes[3]; 
        WaypointNode nextNode = miniGame.AllNodes[4];
        _enemy01.MiniGameData.SetCurrentNode(startNode);
        _enemy01.MiniGameData.SetNextNode(nextNode);
        _enemy01.MiniGameData.PassedSegmentPart = 0.6f;
        _enemy01.Position = Vector3.Lerp(startNode.GetWorldPosition(), nextNode.GetWorldPosition(), 0.6f);
        _enemy01.EnableTrainEntering = false;
        _enemy01.RifleSkill.SkillLevel = 5;
        Assert.IsNotTrue(_enemy01.IsRider);
        Planner.instance.CaptureTrain(_enemy01);
        Planner.instance.Update(1, true);
        // From that position, node 4's point is the one expected to be chosen and reached.
        TacticalPoint target = miniGame.AllNodes[4].TacticalPoint;
        Assert.AreEqual(_enemy01.MiniGameData.TacticalPointId, target.Id);
        Assert.IsTrue(target.IsAttached(_enemy01) == null);
        Assert.IsTrue(Planner.instance.UnitHasAction(_enemy01, typeof(Move)));
        Assert.IsTrue(_enemy01.MiniGameData.Target != null);
        Planner.instance.Update(100);
        Assert.IsTrue(target.IsAttached(_enemy01) != null);
    }

    [Test]
    public void ShootingPointPriorityTest()
    {
        // All three have skill level 1 and no train entering; their array order fixes which enemy
        // the asserts expect at each point.
        var revolverEnemy = TestHelper.CreateEnemyCharacter("Revolver", 15, 10, 10, 10);
        revolverEnemy.RevolverSkill.SkillLevel = 1;
        revolverEnemy.EnableTrainEntering = false;
        var secondRevolverEnemy = TestHelper.CreateEnemyCharacter("Revolver01", 15, 10, 10, 10);
        secondRevolverEnemy.RevolverSkill.SkillLevel = 1;
        secondRevolverEnemy.EnableTrainEntering = false;
        var rifleEnemy = TestHelper.CreateEnemyCharacter("Rifle", 15, 10, 10, 10);
        rifleEnemy.RifleSkill.SkillLevel = 1;
        rifleEnemy.EnableTrainEntering = false;

        var enemies = new[] { revolverEnemy, rifleEnemy, secondRevolverEnemy };

        var pathfinder = new NodesPathfinder();
        // Node 1 gets the shooting point context, and the mini game is placed at (-20,0,-49) with
        // a scale factor of 20.
        MiniGame miniGame = CreateDefaultTrainAndMiniGameWithGraph(enemies, pathfinder, "Database/System/TacticalPoints/Model/UnitTestContexts/ShootingPointContextUnitTest", new Vector3(-20, 0, -49), 20);
        
        Planner.instance.CaptureTrain(enemies[0]);
        Planner.instance.CaptureTrain(enemies[1]);
        Planner.instance.CaptureTrain(enemies[2]);

        Planner.instance.Update(100);

        // Expected assignment after 100 s: first revolver at node 0, rifle at node 4, second
        // revolver at node 1 (the substituted shooting point).
        TacticalPoint revolverTarget = miniGame.AllNodes[0].TacticalPoint;
        TacticalPoint rifleTarget =    miniGame.AllNodes[4].TacticalPoint;
        TacticalPoint dynamiteTarget = miniGame.AllNodes[1].TacticalPoint;
        
        Assert.IsTrue(revolverTarget.IsAttached(enemies[0]) != null);
        Assert.IsTrue(rifleTarget.IsAttached(enemies[1]) != null);
        Assert.IsTrue(dynamiteTarget.IsAttached(enemies[2]) != null);
    }

    /// <summary>
    /// Builds a train, lays out five nodes relative to its first two carriages, and gives nodes 0,
    /// 1, 3 and 4 tactical point contexts, leaving node 2 without one. It links the nodes with
    /// weight 1 and creates the mini game through TacticalPointInMiniGameSearchTest. Each character
    /// is then placed on its start node with a waypoint target. Node 1 uses tpUriForSubsitution
    /// when it is non-empty, otherwise the base context.
    /// </summary>
    public static MiniGame CreateDefaultTrainAndMiniGameWithGraph(Character[] characters, NodesPathfinder pathfinder, string tpUriForSubsitution = null, Vector3 miniGamePosition = default(Vector3), float scaleFactor = 1f)
    {
        Train train = TestHelper.CreateTrain(100, 5, 3, 3, 1);
        Vector3 firstCarriagePosition =  train.GetCarriage(0).Position;
        Vector3 secondCarriagePosition =  train.GetCarriage(1).Position;


        // Layout distances are divided by scaleFactor: with 1 they are 15, 5, 20 and 10; with 20
        // they are 0.75, 0.25, 1 and 0.5.
        float trainGamePlaceLength = 15 / scaleFactor;
        float trainGamePlaceWidth = 5 / scaleFactor;
        float trainWagonWidth = 20 / scaleFactor;
        float trainWagonPathLength = 10 / scaleFactor;
       
        // Node positions are Vector2 values of (x, z). If the first carriage were at x=0, z=0 with
        // scale 1, node 0 would be (0,-15) and node 2 would be (20,-35).
        Vector2 nodePosition01 = new Vector2(firstCarriagePosition.x, firstCarriagePosition.z - trainGamePlaceLength);
        Vector2 nodePosition02 = new Vector2(secondCarriagePosition.x, secondCarriagePosition.z - trainGamePlaceLength - trainGamePlaceWidth);

        Vector2 finishNodePosition01 = new Vector2(nodePosition01.x + trainWagonWidth, nodePosition01.y - trainWagonWidth);
        Vector2 finishNodePosition02 = new Vector2((nodePosition01.x + nodePosition02.x) * 0.5f, finishNodePosition01.y + trainGamePlaceWidth);

        Vector2 finishPathPosition3 = new Vector2(finishNodePosition02.x - trainWagonWidth, finishNodePosition02.y - trainWagonPathLength);
        
        // Whole positions, carriage coordinates included, are multiplied by 20. In the example
        // above, node 0 becomes (0,-300).
        nodePosition01 = nodePosition01 * 20;
        nodePosition02 = nodePosition02 * 20;
        
        finishNodePosition01 = finishNodePosition01 * 20;
        finishNodePosition02 = finishNodePosition02 * 20;
        
        finishPathPosition3 = finishPathPosition3 * 20;

        var node0 = new WaypointNode
        {
            position = nodePosition01,
            Id = 0
        };
        
        // Each node is initialised with the static position provider before its tactical point
        // context is attached.
        node0.Init(_positionProvider);
        node0.tacticalPointEditorContext = new WaypointEditorTacticalPoint{tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest"};
        var node1 = new WaypointNode
        {
            position = nodePosition02,
            Id = 1
        };
        node1.Init(_positionProvider);
        node1.tacticalPointEditorContext = new WaypointEditorTacticalPoint{tacticalPointUri = string.IsNullOrEmpty(tpUriForSubsitution) ? "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" : tpUriForSubsitution};
        // All links have weight 1, so route costs depend only on the node layout.
        node0.LinkWith(node1, 1);
        
        var node2 = new WaypointNode()
        {
            position = finishNodePosition01,
            Id = 2
        };
        // Node 2 has no tactical point and serves only as a path node linked to nodes 0 and 3.
        node2.Init(_positionProvider);
        node0.LinkWith(node2, 1);
        var node3 = new WaypointNode
        {
            position = finishNodePosition02,
            Id = 3
        };
        node3.Init(_positionProvider);
        node3.tacticalPointEditorContext = new WaypointEditorTacticalPoint{tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest"};
        
        // Node 3 joins nodes 0, 1 and 2, and node 4 is reachable from nodes 1 and 3.
        node0.LinkWith(node3, 1);
        node1.LinkWith(node3, 1);
        node2.LinkWith(node3, 1);
        
        var node4 = new WaypointNode
        {

            position = finishPathPosition3,
            Id = 4
        };
        node4.Init(_positionProvider);
        node4.tacticalPointEditorContext = new WaypointEditorTacticalPoint{tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest"};
        node1.LinkWith(node4, 1);
        node3.LinkWith(node4, 1);
        // Listed in Id order; the tests index miniGame.AllNodes by these ids.
        List<WaypointNode> nodes = new List<WaypointNode>
        {
            node0, node1, node2, node3, node4,
        };

        // The characters' MiniGameData.CurrentNodeId, read below, is expected to be set by this
        // call.
        var miniGame = TacticalPointInMiniGameSearchTest.CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(nodes, characters, pathfinder, miniGamePosition);

        // A null character array skips placement, and only the mini game is returned.
        if (characters != null)
        {
            for (int i = 0, iMax = characters.Length; i < iMax; i++)
            {
                var character = characters[i];

                WaypointNode characterStartNode = miniGame.AllNodes[character.MiniGameData.CurrentNodeId];
                character.Position = characterStartNode.GetWorldPosition();
                // Each character gets a waypoint target on its start node with float.MaxValue as
                // its value.
                character.WaypointTarget = WaypointTarget.Instantiate(character, characterStartNode, float.MaxValue, character);   
            }
        }

        return miniGame;
    }
}
