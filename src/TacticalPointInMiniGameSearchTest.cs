/*
 * Tests tactical point search over mini-game waypoint graphs with NUnit. Most tests build a few
 * WaypointNodes, give some of them a tactical point context URI and link them. They then pass the
 * nodes to CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter, which clears leftover
 * points, fills accessibility, builds the MiniGame and binds the characters to its first node.
 * Each test then fills NodeSearchProperties and calls CheckTacticalPointSearch or
 * CheckTacticalPointSearchFillReserve, which compare the returned node, slot, reservation and path
 * with what the test expects. Steps within a test share state: slot attachments, reservations, the
 * searcher's current and next node, and the reused properties object all carry over to the next
 * check.
 */
using NUnit.Framework;
using UnityEngine;
using System.Collections.Generic;
using Object = System.Object;

using System;
using GOAP;

/// <summary>
/// Each test gets a fresh searcher from SetupTest. The pathfinder and position provider fields are
/// static and replaced on every setup. The public static builders take them as arguments rather
/// than reading the fields.
/// </summary>
[TestFixture]
public class TacticalPointInMiniGameSearchTest : BaseTest
{
	/// <summary>
	/// Replaced in SetupTest before each test. The builders and the accessibility passes receive it
	/// through parameters.
	/// </summary>
	private static NodesPathfinder _pathfinder;
	/// <summary>
	/// Passed to the Init of each node built in this file, always before any context or link is set
	/// on that node.
	/// </summary>
	private static IWorldPositionProvider _positionProvider;
	/// <summary>
	/// The searcher in nearly every test. The builder replaces its MiniGameData, so a test that
	/// rebuilds the mini-game, as AccessbilityInSearchTest does, rebinds it to the new graph.
	/// </summary>
	private Character _enemy01;


	/// <summary>
	/// Runs before each test: base setup first, then a new pathfinder, position provider and
	/// searcher. As a result, a character used in one test does not reach the next through these
	/// fields.
	/// </summary>
	[SetUp]
	public override void SetupTest()
	{
		base.SetupTest();

		_pathfinder = new NodesPathfinder();
		_positionProvider = new WalkableNodeTest.DummyPositionProvider();
        // Tests read _enemy01.MiniGameData only after a builder has assigned it.
        _enemy01 = TestHelper.CreateEnemyCharacter("hertz", 15, 10, 10, 10);
    }

    [Test]
	public void NodeSearchPropertiesCreationTest()
	{
		// A freshly constructed properties object must already hold every default that
		// CheckNodeSearchPropertiesDefaultValues asserts.
		NodeSearchProperties searchProperties = new NodeSearchProperties();

		CheckNodeSearchPropertiesDefaultValues(searchProperties);
	}


    [Test]
    public void NodeSearchPropertiesResetTest()
    {
		// Moves the properties away from their defaults, then expects Reset to restore every value
		// the default check covers.
		NodeSearchProperties searchProperties = new NodeSearchProperties();

		CheckNodeSearchPropertiesDefaultValues(searchProperties);
		searchProperties.kindMask = 2;
		searchProperties.slotKindMask = 1;
		searchProperties.searcher = _enemy01;
		searchProperties.range = 100f;
		searchProperties.point = new Vector3(55f, 0.3f, 14f);
		searchProperties.pointsKindsPriorities = new int[] { 1 };
		// Any non-null delegate differs from the null default. No search runs in this test, so the
		// body is never called.
		searchProperties.searchPredicate = (TacticalPointItem x, NodeSearchProperties y) => x.node.Id == 0;
		// Any value other than the Ally plus Enemy sum counts as changed.
		searchProperties.sideMaks = 2;
		searchProperties.excludeDestinationCenterFromPath = true;
		searchProperties.includeOccupied = true;
		searchProperties.includeSelfOccupied = true;
		// A second character, so Reset has to null a reference that is distinct from searcher.
		searchProperties.inSlotAttachable = TestHelper.CreateEnemyCharacter("buzz", 15, 10, 10, 10);
		// False is the changed value here because this flag defaults to true.
		searchProperties.includeNextSlotsInSelfOccupied = false;

		searchProperties.Reset();

		CheckNodeSearchPropertiesDefaultValues(searchProperties);
    }


	/// <summary>
	/// Asserts the full default state: the no-kind mask, the Closest search, both sides, both slot
	/// kinds, zero range and point, and null searcher, attachable, predicate and priorities. Every
	/// boolean is false except includeNextSlotsInSelfOccupied, which is true.
	/// </summary>
	private static void CheckNodeSearchPropertiesDefaultValues(NodeSearchProperties searchProperties)
	{
		// None (a plain point) is the default kind mask; tests that leave the mask alone search plain points only.
		Assert.AreEqual(searchProperties.kindMask, (int)ETacticalPointKind.None);
		Assert.IsNotTrue(searchProperties.excludeDestinationCenterFromPath);
		Assert.IsTrue(searchProperties.searcher == null);
		Assert.IsTrue(searchProperties.inSlotAttachable == null);
		Assert.IsTrue(searchProperties.searchPredicate == null);
		Assert.IsTrue(searchProperties.pointsKindsPriorities == null);
		Assert.IsNotTrue(searchProperties.includeOccupied);
		Assert.IsNotTrue(searchProperties.includeSelfOccupied);
		Assert.IsTrue(searchProperties.includeNextSlotsInSelfOccupied);
		// Floats are compared with Mathf.Approximately. The point is checked through the length of
		// its difference from zero, so all three components are covered by one assertion.
		Assert.IsTrue(Mathf.Approximately(searchProperties.range, 0f));
		Assert.IsTrue(Mathf.Approximately((searchProperties.point - Vector3.zero).magnitude, 0f));
		Assert.AreEqual(searchProperties.searchKind, ENodeSearchKind.Closest);
		// Adding flag values gives the same result as OR-ing them only while the flags share no
		// bit. The same holds for the slot kind sum below and for the kind sums used in the search
		// tests.
		Assert.AreEqual(searchProperties.sideMaks, (int)ESide.Ally + (int)ESide.Enemy);
		Assert.AreEqual(searchProperties.slotKindMask, (int)ETacticalPointSlotKind.Primary + (int)ETacticalPointSlotKind.Secondary);
    }


    [Test]
	public void NodeSearchCorrectAlgorithmsTest()
	{
		// GetAlgorithm must return the delegate stored in NodeSearchAlgorithms for each kind.
		// Delegate == compares target and method, so a wrapper around the stored method would fail
		// even if it behaved the same.
		Assert.IsTrue(NodeSearchAlgorithms.NodeSearchClosest == NodeSearchAlgorithms.GetAlgorithm(ENodeSearchKind.Closest));
		Assert.IsTrue(NodeSearchAlgorithms.NodeSearchClosestToTrain == NodeSearchAlgorithms.GetAlgorithm(ENodeSearchKind.ClosestToTrain));
		Assert.IsTrue(NodeSearchAlgorithms.NodeSearchClosestToPoint == NodeSearchAlgorithms.GetAlgorithm(ENodeSearchKind.ClosestToPoint));
		Assert.IsTrue(NodeSearchAlgorithms.NodeSearchFurthestFromTrain == NodeSearchAlgorithms.GetAlgorithm(ENodeSearchKind.FurthestFromTrain));
		Assert.IsTrue(NodeSearchAlgorithms.NodeSearchFurthestFromPoint == NodeSearchAlgorithms.GetAlgorithm(ENodeSearchKind.FurthestFromPoint));
		// The kind count is one less than the number of ETacticalPointKind members. Adding a
		// member changes it, and PrioritySearchTest sizes its priority array from it.
		Assert.AreEqual(NodeSearchAlgorithms.tacticalPointKindsCount, Enum.GetValues(typeof(ETacticalPointKind)).Length - 1);
	}


	/// <summary>
	/// Checks that tactical points are numbered in node-list order. Nodes 1 and 2 carry contexts,
	/// so the builder expects them at indices 0 and 1 with a total of 2, while nodes 0 and 3 stay
	/// plain waypoints.
	/// </summary>
	[Test]
	public void TacticalPointsEnumerationTest()
	{
		List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(0f, 0f), Id = 0 },
			new WaypointNode() { position = new Vector2(1f, 0f), Id = 1 },
			new WaypointNode() { position = new Vector2(-1f, 0f), Id = 2 },
			new WaypointNode() { position = new Vector2(0f, -1f), Id = 3 }
		};

		WaypointNode[] allNodes = restructuredNodes.ToArray();

		foreach (WaypointNode node in allNodes)
		{
			node.Init(_positionProvider);
		}

		allNodes[1].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
		allNodes[2].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };

		// No search runs here. The builder still receives the linked graph for its accessibility
		// passes.
		allNodes[0].LinkWith(allNodes[2], 1f);
		allNodes[3].LinkWith(allNodes[1], 1f);

		CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);
    }


	/// <summary>
	/// Same four-node graph with no contexts: the builder's loop finds no URI, pointIndex stays -1,
	/// and the count check expects 0 points. The loop reads tacticalPointEditorContext on every
	/// node, so this relies on a node created without an assigned context still having a non-null
	/// context whose URI is null or empty.
	/// </summary>
	[Test]
	public void NoTacticalPointsEnumerationTest()
	{
		List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(0f, 0f), Id = 0 },
			new WaypointNode() { position = new Vector2(1f, 0f), Id = 1 },
			new WaypointNode() { position = new Vector2(-1f, 0f), Id = 2 },
			new WaypointNode() { position = new Vector2(0f, -1f), Id = 3 }
		};

		WaypointNode[] allNodes = restructuredNodes.ToArray();

		foreach (WaypointNode node in allNodes)
		{
			node.Init(_positionProvider);
		}

		allNodes[0].LinkWith(allNodes[2], 1f);
		allNodes[3].LinkWith(allNodes[1], 1f);

		CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);
	}


	/// <summary>
	/// Builds a MiniGame over the given nodes and checks that its tactical points line up with the
	/// nodes that carry a context URI. First it drops points left in the shared manager and fills
	/// node and point accessibility with the pathfinder. It then creates the model through the
	/// factory, places it, generates its objects and tactical points, and gives each character
	/// MiniGameData on node 0. The search helpers query the returned mini-game.
	/// </summary>
	public static MiniGame CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(List<WaypointNode> nodes, Character[] characters, NodesPathfinder pathfinder, Vector3 miniGamePosition = default(Vector3))
	{
		// TacticalPointManager.instance is a shared instance that outlives a test, so points
		// registered by an earlier mini-game are removed and destroyed before new ones are made.
		// Update with a zero step then runs once after the destroys.
		List<TacticalPoint> restructuredTacticalPoints = TacticalPointManager.instance.RemoveForParent(-1);
		restructuredTacticalPoints.ForEach((TacticalPoint tp) => tp.Destroy());
		TacticalPointManager.instance.Update(0f, true);
		// Both accessibility passes run on the raw node list before the mini-game exists.
		// AccessbilityInSearchTest depends on them: it expects no shelter to be found when the
		// shelter's node has no link to the rest of the graph.
		TacticalPointEditorHelpers.ParseAndFillAccessibleWaypointsForTacticalPoints(nodes, pathfinder);
		TacticalPointEditorHelpers.ParseAndFillAccessibleTacticalPointsForWaypointNodes(nodes, pathfinder);
		// The context gets the caller's list. Tests compare search results by reference with their
		// own allNodes entries, so the node objects have to come back out of the mini-game
		// unchanged.
		MiniGameContext ctx = new MiniGameContext()
		{
			allNodes = nodes
		};

		MiniGame minigame = BaseFactory<MiniGame, MiniGameView, MiniGameController, MiniGameContext, MiniGameHolder, MiniGame.Factory>.Instance.CreateModel(ctx);
		// Orientation and placement are set before objects and tactical points are generated.
		// miniGamePosition is the zero vector unless a caller passes one.
		minigame.Direction = -Vector3.forward;
		minigame.Position = miniGamePosition;
		// Object scheme generation comes before CreateTacticalPoints, and both come before binding
		// characters and the enumeration checks below.
		minigame.GenerateMiniGameObjectsScheme(0);
		minigame.CreateTacticalPoints(false);

		// A null characters array skips binding, and the enumeration checks still run.
		if (characters != null)
		{
			for (int i = 0, count = characters.Length; i < count; i++)
			{
				// Each character starts on the first waypoint node, or on no node when the
				// mini-game has none. Tests that need a different start call SetCurrentNode
				// afterwards.
				characters[i].MiniGameData = new MiniGameData(minigame, minigame.Id, minigame.GetWaypointNodesCount() > 0 ? minigame.GetWaypointNode(0) : null);
			}
		}

		// Starts at -1 and is pre-incremented, so the first context node found must be tactical
		// point 0. For example, contexts on nodes 1 and 2 give GetTacticalPointNode(0) == node 1
		// and GetTacticalPointNode(1) == node 2, with an expected count of 2.
		int pointIndex = -1;

		for (int i = 0, count = nodes.Count; i < count; i++) 
		{
			WaypointNode tpNode = nodes[i];

			if (!string.IsNullOrEmpty(tpNode.tacticalPointEditorContext.tacticalPointUri))
			{
				// Points must appear in the same order as their nodes in the list. Each one must
				// also be reachable through its own TacticalPointItemId.
				Assert.AreEqual(tpNode, minigame.GetTacticalPointNode(++pointIndex));
				Assert.AreEqual(tpNode, minigame.GetTacticalPointNode(tpNode.TacticalPointItemId));
				Assert.IsNotNull(tpNode.TacticalPoint);
			}
		}

		// pointIndex + 1 is the number of context nodes. When there are none it is 0, so the
		// mini-game must then report no points.
		Assert.AreEqual(pointIndex + 1, minigame.GetTacticalPointsCount());

		return minigame;
	}


	/// <summary>
	/// The base point is at x=4 (node 0) and the shelter at x=2 (node 1). With a shelter-only mask
	/// the base point is excluded, so node 1 is the only possible answer.
	/// </summary>
	[Test]
	public void SimpleSearchTest()
	{
		List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(4f, 0f), Id = 0 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 1 }
		};

        WaypointNode[] allNodes = restructuredNodes.ToArray();

        foreach (WaypointNode node in allNodes)
        {
            node.Init(_positionProvider);
        }         

        allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
		allNodes[0].LinkWith(allNodes[1], 1f);
        allNodes[1].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };

		MiniGame minigame = CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);
		NodeSearchProperties searchProps = new NodeSearchProperties();
		// The builder left the searcher's current node at node 0; only Position changes here.
		_enemy01.Position = new Vector3(1f, 0f, 0f);
		searchProps.searcher = _enemy01;
		searchProps.kindMask = (int)ETacticalPointKind.Shelter;
		CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);
	}


	/// <summary>
	/// One shelter node with slot 0. Before anyone sits there, slot 0 is found for a Primary
	/// request. After enemy02 attaches, a plain request returns null for both characters. The third
	/// argument (includeOccupied) opens the slot to anyone, and the fourth (includeSelfOccupied)
	/// opens it only to its occupant.
	/// </summary>
	[Test]
    public void FindTacticalPointSlotTest()
	{
		Character enemy02 = TestHelper.CreateEnemyCharacter("4th", 15, 10, 10, 10);
        List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(4f, 0f), Id = 0 }
		};

        WaypointNode[] allNodes = restructuredNodes.ToArray();

        foreach (WaypointNode node in allNodes)
        {
            node.Init(_positionProvider);
        }         

        allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };

		MiniGame minigame = CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);
		TacticalPoint tp = allNodes[0].TacticalPoint;
        TacticalPointSlot slot = tp.GetSlot(0);
		Assert.AreEqual(tp.FindSlotForCharacter(_enemy01, (int)ETacticalPointSlotKind.Primary), slot);

        // From here on slot 0 is occupied, and the assertions below show which flags let it be
        // returned again.
        slot.Attach(enemy02);

		Assert.IsTrue(tp.FindSlotForCharacter(_enemy01, (int)ETacticalPointSlotKind.Primary) == null);
		Assert.AreEqual(tp.FindSlotForCharacter(_enemy01, (int)ETacticalPointSlotKind.Primary, true), slot);
		// Sitting in the slot does not make it findable by its own occupant unless a flag allows
		// it.
		Assert.IsTrue(tp.FindSlotForCharacter(enemy02, (int)ETacticalPointSlotKind.Primary) == null);
		Assert.AreEqual(tp.FindSlotForCharacter(enemy02, (int)ETacticalPointSlotKind.Primary, true), slot);
		// includeSelfOccupied does not help a character who is not the occupant.
		Assert.IsTrue(tp.FindSlotForCharacter(_enemy01, (int)ETacticalPointSlotKind.Primary, false, true) == null);
		Assert.AreEqual(tp.FindSlotForCharacter(enemy02, (int)ETacticalPointSlotKind.Primary, false, true), slot);
    }


	/// <summary>
	/// Like FindTacticalPointSlotTest, but the slot kind holds both the Primary and the Secondary
	/// bits. A request for either kind alone therefore matches it before anyone attaches.
	/// </summary>
	[Test]
	public void FindTacticalPointMixedSlotTest()
	{
        Character enemy02 = TestHelper.CreateEnemyCharacter("4th", 15, 10, 10, 10);
        List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(4f, 0f), Id = 0 }
		};

        WaypointNode[] allNodes = restructuredNodes.ToArray();

        foreach (WaypointNode node in allNodes)
        {
            node.Init(_positionProvider);
        }         

        allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTestMixedSlot" };

        MiniGame minigame = CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);
        TacticalPoint tp = allNodes[0].TacticalPoint;
        TacticalPointSlot slot = tp.GetSlot(0);
		ETacticalPointSlotKind slotKind = slot.Kind;
		Assert.IsTrue((slotKind & ETacticalPointSlotKind.Primary) != 0 && (slotKind & ETacticalPointSlotKind.Secondary) != 0); // проверяем микстованность
        Assert.AreEqual(tp.FindSlotForCharacter(_enemy01, (int)ETacticalPointSlotKind.Primary), slot);

        slot.Attach(enemy02);

        // With enemy02 attached, a Secondary-only request fails just as a Primary one would. The
        // occupancy rule does not depend on which kind bit matched.
        Assert.IsTrue(tp.FindSlotForCharacter(_enemy01, (int)ETacticalPointSlotKind.Secondary) == null);
        Assert.AreEqual(tp.FindSlotForCharacter(_enemy01, (int)ETacticalPointSlotKind.Primary, true), slot);
        // Asking with both kind bits still returns null for the occupant unless
        // includeSelfOccupied is set, as the last assertion shows.
        Assert.IsTrue(tp.FindSlotForCharacter(enemy02, (int)ETacticalPointSlotKind.Primary + (int)ETacticalPointSlotKind.Secondary) == null);
        Assert.AreEqual(tp.FindSlotForCharacter(enemy02, (int)ETacticalPointSlotKind.Primary, true), slot);
        Assert.IsTrue(tp.FindSlotForCharacter(_enemy01, (int)ETacticalPointSlotKind.Secondary, false, true) == null);
        Assert.AreEqual(tp.FindSlotForCharacter(enemy02, (int)ETacticalPointSlotKind.Primary + (int)ETacticalPointSlotKind.Secondary, false, true), slot);
    }


	/// <summary>
	/// Node 0 is a shelter with two slots and node 1 a shelter with one. After the searcher
	/// attaches to a node-0 slot, node 0 stays the answer while includeNextSlotsInSelfOccupied is
	/// true, since that point still has a free slot. The search moves to node 1 when the flag is
	/// false.
	/// </summary>
	[Test]
	public void IncludeNextSlotsInSelfOccupiedTest()
	{
		List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(4f, 0f), Id = 0 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 1 }
		};

		WaypointNode[] allNodes = restructuredNodes.ToArray();

		foreach (WaypointNode node in allNodes)
		{
			node.Init(_positionProvider);
		}

		allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContext2SlotsUnitTest" };
		allNodes[0].LinkWith(allNodes[1], 1f);
		allNodes[1].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };

		MiniGame minigame = CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);
		NodeSearchProperties searchProps = new NodeSearchProperties();
		// Both the current node and Position put the searcher on node 0, so node 0 wins before any
		// attachment.
		_enemy01.MiniGameData.SetCurrentNode(allNodes[0]);
		_enemy01.Position = allNodes[0].GetWorldPosition();
		searchProps.searcher = _enemy01;
		searchProps.kindMask |= (int)ETacticalPointKind.Shelter;
		CheckTacticalPointSearch(searchProps, minigame, allNodes[0]);
		// Attach must succeed. The slot taken is whichever one FindSlotForCharacter picks for
		// either kind.
		Assert.IsTrue(allNodes[0].TacticalPoint.FindSlotForCharacter(_enemy01, (int)ETacticalPointSlotKind.Primary + (int)ETacticalPointSlotKind.Secondary).Attach(_enemy01));
        CheckTacticalPointSearch(searchProps, minigame, allNodes[0]);
		searchProps.includeNextSlotsInSelfOccupied = false;
        CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);
        searchProps.includeNextSlotsInSelfOccupied = true;
        CheckTacticalPointSearch(searchProps, minigame, allNodes[0]);
    }


	/// <summary>
	/// Tests occupancy rules on two linked points: a base point at node 0 and a two-slot shelter at
	/// node 1. Characters are attached and detached in sequence, and each search checks which
	/// occupied slots includeOccupied, inSlotAttachable and includeSelfOccupied let back in. Every
	/// step depends on the attachments made before it.
	/// </summary>
	[Test]
	public void OccupiedSearchTest()
	{
		List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(4f, 0f), Id = 0 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 1 }
		};

		WaypointNode[] allNodes = restructuredNodes.ToArray();

		foreach (WaypointNode node in allNodes)
		{
			node.Init(_positionProvider);
		}

		allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
		allNodes[0].LinkWith(allNodes[1], 1f);
		allNodes[1].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContext2SlotsUnitTest" };

		MiniGame minigame = CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);
		NodeSearchProperties searchProps = new NodeSearchProperties();
		_enemy01.MiniGameData.SetCurrentNode(allNodes[0]);
		_enemy01.Position = allNodes[0].GetWorldPosition();
		searchProps.searcher = _enemy01;
		// 255 sets the low eight bits of the kind mask. With it, the test expects both the base
		// point and the shelter to be candidates.
		searchProps.kindMask = 255;

        CheckTacticalPointSearch(searchProps, minigame, allNodes[0]);

		Character firstEnemy = TestHelper.CreateEnemyCharacter("2nd", 15, 10, 10, 10);
		// After this attach, node 0 has nothing free for the searcher, so a search without
		// includeOccupied moves on to node 1.
		TacticalPointSlot firstEnemySlot = allNodes[0].TacticalPoint.FindSlotForCharacter(firstEnemy, (int)ETacticalPointSlotKind.Primary + (int)ETacticalPointSlotKind.Secondary);
		Assert.IsTrue(firstEnemySlot.Attach(firstEnemy));
		// сначала тестим на NotIncludeOccupied выборку, дальше на IncludeOccupied
        CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);
        searchProps.includeOccupied = true;
        // With includeOccupied the nearer node 0 is returned again, and the slot handed back is
        // the one firstEnemy holds.
        TacticalPointSlot res = CheckTacticalPointSearch(searchProps, minigame, allNodes[0]);
		Assert.AreEqual(firstEnemySlot, res);
        searchProps.includeOccupied = false;

        CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);

		// Node 0 is freed and the searcher moves to node 1, so node 1 is now both nearest and
		// free.
		Assert.IsTrue(firstEnemySlot.Detach(firstEnemy));
        _enemy01.MiniGameData.SetCurrentNode(allNodes[1]);
        _enemy01.Position = allNodes[1].GetWorldPosition();
        CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);
		firstEnemySlot = allNodes[1].TacticalPoint.FindSlotForCharacter(firstEnemy, (int)ETacticalPointSlotKind.Primary + (int)ETacticalPointSlotKind.Secondary);
        Assert.IsTrue(firstEnemySlot.Attach(firstEnemy));
        // firstEnemy fills one of node 1's two slots. The other is still free, so node 1 stays the
        // answer.
        CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);       

		Character secondEnemy = TestHelper.CreateEnemyCharacter("3rd", 15, 10, 10, 10);
		TacticalPointSlot secondEnemySlot = allNodes[1].TacticalPoint.FindSlotForCharacter(secondEnemy, (int)ETacticalPointSlotKind.Primary + (int)ETacticalPointSlotKind.Secondary);
        Assert.IsTrue(secondEnemySlot.Attach(secondEnemy));
		// Both node 1 slots are taken, so without includeOccupied the search falls back to node 0,
		// whose slot is free again.
		CheckTacticalPointSearch(searchProps, minigame, allNodes[0]);
        searchProps.includeOccupied = true;
        // Allowing occupied slots brings back node 1, the node the searcher stands on.
        CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);
		Character thirdEnemy = TestHelper.CreateEnemyCharacter("4th", 15, 10, 10, 10);
        TacticalPointSlot thirdEnemySlot = allNodes[0].TacticalPoint.FindSlotForCharacter(thirdEnemy, (int)ETacticalPointSlotKind.Primary + (int)ETacticalPointSlotKind.Secondary);
        Assert.IsTrue(thirdEnemySlot.Attach(thirdEnemy));
		// At this point every slot on both points is held by other characters.
		searchProps.includeOccupied = false;
		CheckTacticalPointSearch(searchProps, minigame, null); // есть занятый, но он не включён в поиск
		searchProps.includeOccupied = true;
		// inSlotAttachable pins the result to the slot firstEnemy holds. CheckTacticalPointSearch
		// then expects that slot from IsAttached rather than from FindSlotForCharacter.
		searchProps.inSlotAttachable = firstEnemy;
		res = CheckTacticalPointSearch(searchProps, minigame, allNodes[1]); // ищется в слоте включённого персонажа (не важно, включён ли он в поиск)
		Assert.AreEqual(firstEnemySlot, res);

        // The searcher now takes the node-0 slot itself, so the next searches contrast a slot held
        // by the searcher with slots held by others.
        thirdEnemySlot.Detach(thirdEnemy);
        Assert.IsTrue(thirdEnemySlot.Attach(_enemy01));
        searchProps.includeOccupied = false;
        searchProps.inSlotAttachable = null;
        CheckTacticalPointSearch(searchProps, minigame, null); // есть занятый, но он не включён в поиск	
		searchProps.includeSelfOccupied = true; // включаем всех
		// includeSelfOccupied returns node 0 and the slot the searcher holds. Node 1's slots stay
		// excluded because includeOccupied is false and others hold them.
		Assert.AreEqual(CheckTacticalPointSearch(searchProps, minigame, allNodes[0]), thirdEnemySlot);
	}


	/// <summary>
	/// Tests kind mask filtering: node 0 holds the base point, node 1 a shelter, and node 2 is a
	/// plain waypoint linked after node 1.
	/// </summary>
	[Test]
	public void KindSearchTest()
	{
		List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(4f, 0f), Id = 0 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 1 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 2 }
		};

		WaypointNode[] allNodes = restructuredNodes.ToArray();

		foreach (WaypointNode node in allNodes)
		{
			node.Init(_positionProvider);
		}

		allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
		allNodes[0].LinkWith(allNodes[1], 1f);
		allNodes[1].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };
		allNodes[1].LinkWith(allNodes[2], 1f);

		MiniGame minigame = CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);
		NodeSearchProperties searchProps = new NodeSearchProperties();
		_enemy01.Position = new Vector3(1f, 0f, 0f);
		searchProps.searcher = _enemy01;
		searchProps.kindMask = (int)ETacticalPointKind.None;

		// Mask None picks the base point, not the shelter, even though the shelter at x=2 is
		// nearer the searcher's Position x=1.
		CheckTacticalPointSearch(searchProps, minigame, allNodes[0]);
		// No turret point exists in this graph, so the search returns null.
		searchProps.kindMask = (int)ETacticalPointKind.Turret;
		CheckTacticalPointSearch(searchProps, minigame, null);
		// OR-ing Shelter into the Turret mask makes the shelter the only match.
		searchProps.kindMask |= (int)ETacticalPointKind.Shelter;

		CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);
	}   


	/// <summary>
	/// Tests priority ordering. The chain 0-1-2-3-4 has a base point at node 0 (x=4), a shelter at
	/// node 1 (x=2), a plain node 2 (x=2), a base point at node 3 (x=5) and a shelter at node 4
	/// (x=7). Priorities are indexed by TacticalPoint.KindIndex, so nodes 0 and 3 share one entry
	/// and nodes 1 and 4 share another. A higher entry wins over distance, and equal entries fall
	/// back to the closest point.
	/// </summary>
	[Test]
	public void PrioritySearchTest()
	{
		List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(4f, 0f), Id = 0 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 1 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 2 },
			new WaypointNode() { position = new Vector2(5f, 0f), Id = 3 },
            new WaypointNode() { position = new Vector2(7f, 0f), Id = 4 }
		};

        WaypointNode[] allNodes = restructuredNodes.ToArray();

        foreach (WaypointNode node in allNodes)
        {
            node.Init(_positionProvider);
        }

		allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
        allNodes[0].LinkWith(allNodes[1], 1f);
        allNodes[1].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };
        allNodes[1].LinkWith(allNodes[2], 1f);
		allNodes[2].LinkWith(allNodes[3], 1f);
		allNodes[3].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
        allNodes[3].LinkWith(allNodes[4], 1f);
		allNodes[4].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };

        MiniGame minigame = CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);
		NodeSearchProperties searchProps = new NodeSearchProperties();
		// Only Position moves. MiniGameData still has node 0 as the current node from the builder,
		// and node 0 is the expected answer throughout the first half.
		_enemy01.Position = allNodes[1].GetWorldPosition();
		searchProps.searcher = _enemy01;
		searchProps.kindMask = (int)ETacticalPointKind.None;

		CheckTacticalPointSearch(searchProps, minigame, allNodes[0]);

		// The mask still admits only base points, so with this array node 0 remains the answer.
		searchProps.pointsKindsPriorities = new int[] { 5, 10 };
		CheckTacticalPointSearch(searchProps, minigame, allNodes[0]);

		// writtenPriorities and searchProps.pointsKindsPriorities are the same array, so the
		// element writes below change the search without reassigning the property. Every entry
		// starts at 0.
		int[] writtenPriorities = searchProps.pointsKindsPriorities = new int[NodeSearchAlgorithms.tacticalPointKindsCount];

        CheckTacticalPointSearch(searchProps, minigame, allNodes[0]); // 0 0 - в любом случае ближайшая

		// Raising the base and shelter entries has no effect yet, because the kind mask still
		// admits only base points.
		writtenPriorities[allNodes[0].TacticalPoint.KindIndex] = 10;
		writtenPriorities[allNodes[1].TacticalPoint.KindIndex] = 15;

        CheckTacticalPointSearch(searchProps, minigame, allNodes[0]);

		searchProps.kindMask = (int)ETacticalPointKind.None + (int)ETacticalPointKind.Shelter;
		writtenPriorities[allNodes[0].TacticalPoint.KindIndex] = 10;
		writtenPriorities[allNodes[1].TacticalPoint.KindIndex] = 15;

		// Shelter at 15 beats base at 10, so node 1 wins over node 0, which is the searcher's
		// current node.
		CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);

		writtenPriorities[allNodes[0].TacticalPoint.KindIndex] = 15;
		writtenPriorities[allNodes[1].TacticalPoint.KindIndex] = 15;

        CheckTacticalPointSearch(searchProps, minigame, allNodes[0]); // 15 == 15 - тогда выбирается ближайшее

		writtenPriorities[allNodes[0].TacticalPoint.KindIndex] = 15;
		writtenPriorities[allNodes[1].TacticalPoint.KindIndex] = 10;

        // Base at 15 beats shelter at 10, giving node 0.
        CheckTacticalPointSearch(searchProps, minigame, allNodes[0]);

        // The searcher moves to node 4 and shelter is ranked above base again. Nodes 1 and 4 share
        // the shelter priority, so distance breaks the tie and node 4, where the searcher stands,
        // wins.
        _enemy01.Position = allNodes[4].GetWorldPosition();
		_enemy01.MiniGameData.SetCurrentNode(allNodes[4]);
        writtenPriorities[allNodes[0].TacticalPoint.KindIndex] = 10;
        writtenPriorities[allNodes[1].TacticalPoint.KindIndex] = 15;

		CheckTacticalPointSearch(searchProps, minigame, allNodes[4]);

		searchProps.kindMask = (int)ETacticalPointKind.None + (int)ETacticalPointKind.Shelter;
        _enemy01.Position = allNodes[0].GetWorldPosition();
        _enemy01.MiniGameData.SetCurrentNode(allNodes[0]);
		// With the array null only distance counts. The searcher is back on node 0, whose base
		// point the mask admits.
		searchProps.pointsKindsPriorities = null;
        CheckTacticalPointSearch(searchProps, minigame, allNodes[0]); // отключение приоритетности поиска
	}


	/// <summary>
	/// Tests slot kind filtering on the shelter at node 1; the Shelter kind mask keeps the base
	/// point out.
	/// </summary>
	[Test]
	public void SlotSearchTest()
	{
		List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(4f, 0f), Id = 0 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 1 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 2 }
		};

		WaypointNode[] allNodes = restructuredNodes.ToArray();

		foreach (WaypointNode node in allNodes)
		{
			node.Init(_positionProvider);
		}

		allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
		allNodes[0].LinkWith(allNodes[1], 1f);
		allNodes[1].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };
		allNodes[1].LinkWith(allNodes[2], 1f);

		MiniGame minigame = CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);
		NodeSearchProperties searchProps = new NodeSearchProperties();
		_enemy01.Position = new Vector3(1f, 0f, 0f);
		searchProps.searcher = _enemy01;
		searchProps.kindMask = (int)ETacticalPointKind.Shelter;

        searchProps.slotKindMask = (int)ETacticalPointSlotKind.Secondary;
        // The test expects null, so as loaded the shelter offers no slot matching Secondary alone.
        CheckTacticalPointSearch(searchProps, minigame, null);

		// Slot Kind is writable and is read when the search runs, so changing it is enough to make
		// the slot match.
		allNodes[1].TacticalPoint.GetSlot(0).Kind = ETacticalPointSlotKind.Secondary;
		CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);

		allNodes[1].TacticalPoint.GetSlot(0).Kind = ETacticalPointSlotKind.Primary;
		searchProps.slotKindMask = (int)ETacticalPointSlotKind.Primary + (int)ETacticalPointSlotKind.Secondary;
		CheckTacticalPointSearch(searchProps, minigame, allNodes[1]); // вне зависимости от типа слота, ok, с обоими
	}


	/// <summary>
	/// A disabled point drops out of the search even when it is the only shelter and is reachable.
	/// </summary>
	[Test]
	public void IsActiveSearchTest()
	{
		List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(4f, 0f), Id = 0 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 1 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 2 }
		};

		WaypointNode[] allNodes = restructuredNodes.ToArray();

		foreach (WaypointNode node in allNodes)
		{
			node.Init(_positionProvider);
		}

		allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
		allNodes[0].LinkWith(allNodes[1], 1f);
		allNodes[1].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };
		allNodes[1].LinkWith(allNodes[2], 1f);

		MiniGame minigame = CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);
		NodeSearchProperties searchProps = new NodeSearchProperties();
		_enemy01.Position = new Vector3(1f, 0f, 0f);
		searchProps.searcher = _enemy01;
		searchProps.kindMask = (int)ETacticalPointKind.Shelter;

        CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);
		allNodes[1].TacticalPoint.Enabled = false;
		CheckTacticalPointSearch(searchProps, minigame, null);
	}


	/// <summary>
	/// Tests side filtering with both base and shelter admitted by the kind mask. With an
	/// Enemy-only side mask the test expects nothing, so neither point is on the Enemy side as
	/// loaded.
	/// </summary>
	[Test]
	public void SideSearchTest()
	{
        List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(4f, 0f), Id = 0 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 1 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 2 }
		};

        WaypointNode[] allNodes = restructuredNodes.ToArray();

        foreach (WaypointNode node in allNodes)
        {
            node.Init(_positionProvider);
        }

        allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
        allNodes[0].LinkWith(allNodes[1], 1f);
        allNodes[1].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };
        allNodes[1].LinkWith(allNodes[2], 1f);

        MiniGame minigame = CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);
        NodeSearchProperties searchProps = new NodeSearchProperties();
        _enemy01.Position = new Vector3(1f, 0f, 0f);
        searchProps.searcher = _enemy01;
        searchProps.kindMask = (int)ETacticalPointKind.Shelter + (int)ETacticalPointKind.None;
		searchProps.sideMaks = (int)ESide.Enemy;

		CheckTacticalPointSearch(searchProps, minigame, null);
		// Once the shelter is on the Enemy side, it is the only point that passes the side mask.
		allNodes[1].TacticalPoint.Side = ESide.Enemy;
		CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);
		allNodes[1].TacticalPoint.Side = ESide.Ally;
		// With both sides allowed, node 0 wins over node 1 even though Position x=1 is nearer node
		// 1's x=2. The searcher's current node from the builder is node 0.
		searchProps.sideMaks |= (int)ESide.Ally;
		CheckTacticalPointSearch(searchProps, minigame, allNodes[0]);
	}


	/// <summary>
	/// searchPredicate acts as an extra filter over the candidates. The searcher stands on node 1
	/// and gets its shelter, and a predicate that keeps only node Id 0 then forces the base point.
	/// </summary>
	[Test]
	public void PredicateSearchTest()
	{
        List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(4f, 0f), Id = 0 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 1 },
			new WaypointNode() { position = new Vector2(3f, 0f), Id = 2 }
		};

        WaypointNode[] allNodes = restructuredNodes.ToArray();

        foreach (WaypointNode node in allNodes)
        {
            node.Init(_positionProvider);
        }

        allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
        allNodes[0].LinkWith(allNodes[1], 1f);
        allNodes[1].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };
        allNodes[1].LinkWith(allNodes[2], 1f);

        MiniGame minigame = CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);
        NodeSearchProperties searchProps = new NodeSearchProperties();
        // Only the current node is set; Position is left as created.
        _enemy01.MiniGameData.SetCurrentNode(allNodes[1]);
        searchProps.searcher = _enemy01;
        searchProps.kindMask = (int)ETacticalPointKind.Shelter + (int)ETacticalPointKind.None;

		CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);
		// The predicate receives each candidate item and the properties; x.node is the candidate's
		// waypoint node.
		searchProps.searchPredicate = (TacticalPointItem x, NodeSearchProperties y) => x.node.Id == 0;
		CheckTacticalPointSearch(searchProps, minigame, allNodes[0]);
	}


	/// <summary>
	/// Tests reachability through links. In the first graph node 1's shelter has no link to node 0
	/// or node 2, and the search finds nothing. The second graph adds a 2-1 link, which makes the
	/// shelter reachable.
	/// </summary>
	[Test]
	public void AccessbilityInSearchTest()
	{
        List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(4f, 0f), Id = 0 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 1 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 2 }
		};

        WaypointNode[] allNodes = restructuredNodes.ToArray();

        foreach (WaypointNode node in allNodes)
        {
            node.Init(_positionProvider);
        }

		allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
        allNodes[1].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };
        // Only nodes 0 and 2 are linked; node 1 is left isolated.
        allNodes[0].LinkWith(allNodes[2], 1f);

        MiniGame minigame = CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);
        NodeSearchProperties searchProps = new NodeSearchProperties();
        _enemy01.Position = new Vector3(1f, 0f, 0f);
        searchProps.searcher = _enemy01;
        searchProps.kindMask = (int)ETacticalPointKind.Shelter;

		// The test expects null even though the shelter exists, is enabled and matches the mask.
		CheckTacticalPointSearch(searchProps, minigame, null);

		// The graph is rebuilt from scratch. The builder clears the previous mini-game's points
		// from the manager and rebinds the searcher to the new node 0.
		restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(4f, 0f), Id = 0 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 1 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 2 }
		};

		allNodes = restructuredNodes.ToArray();

		foreach (WaypointNode node in allNodes)
		{
			node.Init(_positionProvider);
		}

		allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
		allNodes[1].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };
		allNodes[0].LinkWith(allNodes[2], 1f);
		// This link is the only difference from the first graph.
		allNodes[2].LinkWith(allNodes[1], 1f);

		minigame = CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);

		// searchProps is reused from the first half; its searcher now has MiniGameData on the new
		// mini-game.
		CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);
	}


	/// <summary>
	/// Runs Closest searches over the standard graph built by CreateStandardMiniGameWithGraph. The
	/// expectations fit distance measured along links from the searcher's place on the graph,
	/// including a place partway along a segment, rather than straight-line distance.
	/// </summary>
	[Test]
	public void ClosestSearchTest()
	{
		MiniGame minigame = CreateStandardMiniGameWithGraph(_enemy01, _positionProvider, _pathfinder);
		WaypointNode[] allNodes = minigame.AllNodes;
		NodeSearchProperties searchProps = new NodeSearchProperties();
		_enemy01.MiniGameData.SetCurrentNode(allNodes[5]);
		searchProps.searcher = _enemy01;
		searchProps.kindMask = (int)ETacticalPointKind.Shelter; // пусть ищет только shelter

		// From node 5, the shelter at node 4 is one link of 400 away. Node 1's shelter needs the
		// route 5→2→1, about 361 + 206 = 567.
		CheckTacticalPointSearch(searchProps, minigame, allNodes[4]);

		// searching from 0
		_enemy01.MiniGameData.SetCurrentNode(allNodes[0]);
		// From node 0, node 1's shelter is 200 away, while node 4 would need the route 0→1→3→4.
		CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);

		searchProps.kindMask |= (int)ETacticalPointKind.None;
		// Adding None admits node 0's own base point, at distance zero.
		CheckTacticalPointSearch(searchProps, minigame, allNodes[0]);

		// searching from 2
		_enemy01.MiniGameData.SetCurrentNode(allNodes[2]);
		// With node 5 as the next node and before PassedSegmentPart is set, node 1 is expected,
		// about 206 back from node 2.
		_enemy01.MiniGameData.SetNextNode(allNodes[5]);
		CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);
		// With the part set to 1 the test expects node 4, matching a searcher at the node-5 end of
		// the segment: node 4 is 400 away there, node 1 about 567.
		_enemy01.MiniGameData.PassedSegmentPart = 1f;
		CheckTacticalPointSearch(searchProps, minigame, allNodes[4]);

		// searching from 1
		_enemy01.MiniGameData.SetCurrentNode(allNodes[1]);
		// The next node is set twice, and the assertion below expects the searcher to be treated
		// as lying between node 1 and node 3.
		_enemy01.MiniGameData.SetNextNode(allNodes[1]);
		_enemy01.MiniGameData.SetNextNode(allNodes[3]);
        // The 1→3 link is about 412 long. At 0.55, about 227 lies behind and 185 ahead, so node
        // 3's base point (185) beats node 1's shelter (227). Straight-line distance from that
        // spot, about (-20,-55), would favour node 4 at about 158, which the test does not expect.
        _enemy01.MiniGameData.PassedSegmentPart = 0.55f;
        CheckTacticalPointSearch(searchProps, minigame, allNodes[3]);
    }


	/// <summary>
	/// Compares ClosestToTrain with Closest on a five-node graph placed relative to the first two
	/// carriages of a test train. Shelters sit on nodes 0 and 4, base points on nodes 1 and 3, and
	/// node 2 is plain. ClosestToTrain ranks points by nearness to the train and Closest by
	/// nearness to the searcher, and the test expects the two to disagree.
	/// </summary>
	[Test]
	public void ClosestToTrainSearchTest()
	{
		// The train's arguments go straight to TestHelper.CreateTrain; only the first two carriage
		// positions are read from it.
		Train firstBcmTrain = TestHelper.CreateTrain(100.0f, 5, 3, 3, 1);
		Vector3 firstCarriageWorldPosition = firstBcmTrain.GetCarriage(0).Position;
		Vector3 secondCarriageWorldPosition = firstBcmTrain.GetCarriage(1).Position;
		// Carriage world x and z become node x and y. Node 0's y is 15 less than carriage 0's z,
		// and node 1's is 20 less than carriage 1's. The other nodes are offsets from these two.
		Vector2 zeroCarriageStepStepXY = new Vector2(firstCarriageWorldPosition.x, firstCarriageWorldPosition.z - 15f);
		Vector2 firstCarriageStepStepXY = new Vector2(secondCarriageWorldPosition.x, secondCarriageWorldPosition.z - 15f - 5f);
		Vector2 outerBcmInhallationNode = new Vector2(zeroCarriageStepStepXY.x + 20f, zeroCarriageStepStepXY.y - 20f);
		// Node 3's x is halfway between nodes 0 and 1, and its y is 5 above node 2's.
		Vector2 innerBcmInhallationNode = new Vector2((zeroCarriageStepStepXY.x + firstCarriageStepStepXY.x) * 0.5f, outerBcmInhallationNode.y + 5f);
        Vector2 outerShelterNode = new Vector2(innerBcmInhallationNode.x - 20f, innerBcmInhallationNode.y - 10f);

        // All five positions are scaled by 20 after being derived, so carriage coordinates and
        // offsets grow alike. For example, the 15 below carriage 0 becomes 300, and node 2's
        // 20-by-20 step from node 0 becomes 400 by 400.
        zeroCarriageStepStepXY *= 20;
        firstCarriageStepStepXY *= 20;
        outerBcmInhallationNode *= 20;
        innerBcmInhallationNode *= 20;
        outerShelterNode *= 20;       

        List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = zeroCarriageStepStepXY, Id = 0 },
			new WaypointNode() { position = firstCarriageStepStepXY, Id = 1 },
			new WaypointNode() { position = outerBcmInhallationNode, Id = 2 },
			new WaypointNode() { position = innerBcmInhallationNode, Id = 3 },
			new WaypointNode() { position = outerShelterNode, Id = 4 }
		};

        WaypointNode[] allNodes = restructuredNodes.ToArray();

        foreach (WaypointNode node in allNodes)
        {
            node.Init(_positionProvider);
        }

		// The shelter is on node 0, next to carriage 0. Links from node 0 reach nodes 1, 2 and 3.
		allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };
		allNodes[0].LinkWith(allNodes[1], 1f);
        allNodes[0].LinkWith(allNodes[2], 1f);
        allNodes[1].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
        allNodes[0].LinkWith(allNodes[3], 1f);
		allNodes[3].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
        // order below is important
        allNodes[1].LinkWith(allNodes[3], 1f);
        allNodes[2].LinkWith(allNodes[3], 1f);
        allNodes[1].LinkWith(allNodes[4], 1f);
        allNodes[3].LinkWith(allNodes[4], 1f);
        allNodes[4].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };
        MiniGame minigame = CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);
		NodeSearchProperties searchProps = new NodeSearchProperties();
		// searchKind selects the algorithm through NodeSearchAlgorithms.GetAlgorithm. The paired
		// searches below switch it while keeping the mask and starting node the same.
		searchProps.searchKind = ENodeSearchKind.ClosestToTrain;
		searchProps.kindMask = (int)ETacticalPointKind.Shelter;
		_enemy01.MiniGameData.SetCurrentNode(allNodes[4]);
		_enemy01.Position = allNodes[4].GetWorldPosition();
		searchProps.searcher = _enemy01;

		// From node 4, the shelter at node 0 beside the train is preferred over the shelter the
		// searcher stands on.
		CheckTacticalPointSearch(searchProps, minigame, allNodes[0]); // ищем самое ближайшее shelter к поезду

		searchProps.searchKind = ENodeSearchKind.Closest;
		searchProps.kindMask = (int)ETacticalPointKind.Shelter;
		_enemy01.MiniGameData.SetCurrentNode(allNodes[4]);
		searchProps.searcher = _enemy01;

		CheckTacticalPointSearch(searchProps, minigame, allNodes[4]); // ищем ближайшее к врагу

		searchProps.searchKind = ENodeSearchKind.ClosestToTrain;
		searchProps.kindMask = (int)ETacticalPointKind.None;

		_enemy01.MiniGameData.SetCurrentNode(allNodes[2]);
		// From node 2, ClosestToTrain expects node 1's base point while Closest expects node 3's,
		// so the two kinds rank the same pair of base points in opposite order.
		CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);
        searchProps.searchKind = ENodeSearchKind.Closest;
        searchProps.kindMask = (int)ETacticalPointKind.None;

        _enemy01.MiniGameData.SetCurrentNode(allNodes[2]);
        CheckTacticalPointSearch(searchProps, minigame, allNodes[3]);
	    
		// проверка начала найденной точки
        searchProps.searchKind = ENodeSearchKind.ClosestToTrain;
		searchProps.kindMask = (int)ETacticalPointKind.Shelter;

		// A searcher 0.6 of the way from node 3 to node 4 still gets node 0 under ClosestToTrain.
		_enemy01.MiniGameData.SetCurrentNode(allNodes[3]);
		_enemy01.MiniGameData.SetNextNode(allNodes[4]);
		_enemy01.MiniGameData.PassedSegmentPart = 0.6f;

		CheckTacticalPointSearch(searchProps, minigame, allNodes[0]);


        searchProps.searchKind = ENodeSearchKind.Closest; // игнорим начальную точку и ищем ближайшую
        _enemy01.MiniGameData.SetCurrentNode(allNodes[3]);
        _enemy01.MiniGameData.SetNextNode(allNodes[4]);
        _enemy01.MiniGameData.PassedSegmentPart = 0.6f;

        // Closest from the same place expects node 4, the shelter at the end of the segment being
        // walked.
        CheckTacticalPointSearch(searchProps, minigame, allNodes[4]);

        searchProps.searchKind = ENodeSearchKind.ClosestToTrain;

        // Even heading from node 1 toward node 0, 0.4 along, ClosestToTrain answers node 0.
        _enemy01.MiniGameData.SetCurrentNode(allNodes[1]);
        _enemy01.MiniGameData.SetNextNode(allNodes[0]);
        _enemy01.MiniGameData.PassedSegmentPart = 0.4f;
        CheckTacticalPointSearch(searchProps, minigame, allNodes[0]);
    }


	/// <summary>
	/// Relies on the graph and train from
	/// TacticalPointCharacterBehaviourTest.CreateDefaultTrainAndMiniGameWithGraph. The last node is
	/// expected as the shelter furthest from the train, and the one before it as the furthest point
	/// of kind None.
	/// </summary>
	[Test]
	public void FurthestFromTrainSearchTest()
	{
		MiniGame minigame = TacticalPointCharacterBehaviourTest.CreateDefaultTrainAndMiniGameWithGraph(new Character[] { _enemy01 }, _pathfinder);
		WaypointNode[] allNodes = minigame.AllNodes;
		int nodesCount = allNodes.Length;
		NodeSearchProperties searchProps = new NodeSearchProperties();
		searchProps.searchKind = ENodeSearchKind.FurthestFromTrain;
		searchProps.kindMask |= (int)ETacticalPointKind.Shelter;

		searchProps.searcher = _enemy01;
		// The searcher's current node is whatever that builder assigned.
		CheckTacticalPointSearch(searchProps, minigame, allNodes[nodesCount - 1]);
        searchProps.searchKind = ENodeSearchKind.FurthestFromTrain;
        searchProps.kindMask = (int)ETacticalPointKind.None;

        searchProps.searcher = _enemy01;
        CheckTacticalPointSearch(searchProps, minigame, allNodes[nodesCount - 1 - 1]);
    }


	[Test]
	public void FurthestFromTrainInRangeSearchTest()
	{
		MiniGame minigame = TacticalPointCharacterBehaviourTest.CreateDefaultTrainAndMiniGameWithGraph(new Character[] { _enemy01 }, _pathfinder);
		WaypointNode[] allNodes = minigame.AllNodes;
		NodeSearchProperties searchProps = new NodeSearchProperties();
		searchProps.searchKind = ENodeSearchKind.FurthestFromTrain;
		searchProps.kindMask |= (int)ETacticalPointKind.Shelter;

		searchProps.searcher = _enemy01;
		// Turns FurthestFromTrain into a bounded search. Only items whose squared distance to
		// Train.userTrain is at most range squared survive, so the furthest shelter within range
		// wins. With range 70 the bound is 4900, which avoids a square root.
		searchProps.searchPredicate = (TacticalPointItem item, NodeSearchProperties props) =>
        {
            Train train = Train.userTrain;
            float range = props.range;

            // The candidate position is its node's world position plus the item's offset, the same
            // expression the other range predicates use.
            return range * range >= train.SqrDistanceTo(item.node.GetWorldPosition() + item.offset);
        };

		searchProps.range = 70f;
		CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);
	}


    /// <summary>
    /// FurthestFromPoint measures from searchProps.point rather than from the searcher or the
    /// train. With the point on the last node the opposite end, node 0, is expected; with the point
    /// on node 3, the last node is expected.
    /// </summary>
    [Test]
	public void FurthestFromPointSearchTest()
	{
		MiniGame minigame = TacticalPointCharacterBehaviourTest.CreateDefaultTrainAndMiniGameWithGraph(new Character[] { _enemy01 }, _pathfinder);
		WaypointNode[] allNodes = minigame.AllNodes;
		int nodesCount = allNodes.Length;
		NodeSearchProperties searchProps = new NodeSearchProperties();
		searchProps.searchKind = ENodeSearchKind.FurthestFromPoint;
		searchProps.kindMask |= (int)ETacticalPointKind.Shelter;

		searchProps.searcher = _enemy01;
		searchProps.point = allNodes[nodesCount - 1].GetWorldPosition();
		CheckTacticalPointSearch(searchProps, minigame, allNodes[0]);

		searchProps.searcher = _enemy01;
		searchProps.point = allNodes[3].GetWorldPosition();
        CheckTacticalPointSearch(searchProps, minigame, allNodes[nodesCount - 1]);
    }


    [Test]
    public void FurthestFromPointInRangeSearchTest()
    {
		MiniGame minigame = TacticalPointCharacterBehaviourTest.CreateDefaultTrainAndMiniGameWithGraph(new Character[] { _enemy01 }, _pathfinder);
		WaypointNode[] allNodes = minigame.AllNodes;
		int nodesCount = allNodes.Length;
		NodeSearchProperties searchProps = new NodeSearchProperties();
		searchProps.searchKind = ENodeSearchKind.FurthestFromPoint;
		searchProps.kindMask |= (int)ETacticalPointKind.Shelter;

		searchProps.searcher = _enemy01;
		// A planar radius test: only the x and z of the difference are squared, so height
		// differences between the point and the candidate are ignored. Range 25 gives a bound of
		// 625.
		searchProps.searchPredicate = (TacticalPointItem item, NodeSearchProperties props) =>
		{
			Vector3 diff = props.point - (item.node.GetWorldPosition() + item.offset);
			float range = props.range;

			return range * range >= diff.x * diff.x + diff.z * diff.z;
		};

		searchProps.point = allNodes[nodesCount - 1].GetWorldPosition();
        searchProps.range = 25f;
		// Node 3 is the furthest shelter still within 25 of the last node.
		CheckTacticalPointSearch(searchProps, minigame, allNodes[3]);
    }


    /// <summary>
    /// Runs ClosestToPoint over the standard graph, measured from searchProps.point given in 2D
    /// through minigame.WorldPos. The expectations match planar nearness in those 2D values.
    /// (350,10) is about 51 from node 0 (400,0) and 150 from node 1 (200,0). (-100,-50) is about
    /// 112 from node 3 and 158 from node 4, and (-100,0) is about 112 from node 4 and 141 from node
    /// 3.
    /// </summary>
    [Test]
	public void ClosestToPointSearchTest()
	{
		MiniGame minigame = CreateStandardMiniGameWithGraph(_enemy01, _positionProvider, _pathfinder);
		WaypointNode[] allNodes = minigame.AllNodes;
		NodeSearchProperties searchProps = new NodeSearchProperties();
		searchProps.searchKind = ENodeSearchKind.ClosestToPoint;
		searchProps.kindMask = (int)ETacticalPointKind.Shelter + (int)ETacticalPointKind.None;
		// The searcher starts on node 3, yet node 0 at the far end is expected, because nearness
		// is measured to the point.
		_enemy01.MiniGameData.SetCurrentNode(allNodes[3]);
		searchProps.searcher = _enemy01;
		searchProps.point = minigame.WorldPos(new Vector2(350f, 10f));
		CheckTacticalPointSearch(searchProps, minigame, allNodes[0]);

		_enemy01.MiniGameData.SetCurrentNode(allNodes[0]);
		searchProps.point = minigame.WorldPos(new Vector2(250f, 10f));
		CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);

		searchProps.point = minigame.WorldPos(new Vector2(-100f, -50f));
        CheckTacticalPointSearch(searchProps, minigame, allNodes[3]);

		searchProps.point = minigame.WorldPos(new Vector2(-100f, 0f));
        CheckTacticalPointSearch(searchProps, minigame, allNodes[4]);

		// Occupying node 4's shelter slot moves the answer for (-100,0) to node 3 until
		// includeOccupied admits node 4 again.
		Character enemy02 = TestHelper.CreateEnemyCharacter("3rd", 15, 10, 10, 10);
		TacticalPointSlot shelterFirstSlot = allNodes[4].TacticalPoint.FindSlotForCharacter(enemy02, (int)ETacticalPointSlotKind.Primary + (int)ETacticalPointSlotKind.Secondary);
		Assert.IsTrue(shelterFirstSlot.Attach(enemy02));
		CheckTacticalPointSearch(searchProps, minigame, allNodes[3]);

		searchProps.includeOccupied = true;
		CheckTacticalPointSearch(searchProps, minigame, allNodes[4]);
		searchProps.includeOccupied = false;

        CheckTacticalPointSearch(searchProps, minigame, allNodes[3]);
    }


    /// <summary>
    /// The predicate bounds the search to a planar radius around searchProps.point, and searchKind
    /// chooses among the survivors. Ranges are compared in world units, after WorldPos and
    /// GetWorldPosition, not in the 2D values passed to WorldPos. With range 5 the test expects
    /// node 1, which lies about 22 units from (220,10) in those 2D values.
    /// </summary>
    [Test]
    public void ClosestToPointInRangeSearchTest()
    {
		MiniGame minigame = CreateStandardMiniGameWithGraph(_enemy01, _positionProvider, _pathfinder);
		WaypointNode[] allNodes = minigame.AllNodes;
		NodeSearchProperties searchProps = new NodeSearchProperties();
        searchProps.searchKind = ENodeSearchKind.PointIsInRange;
        searchProps.searcher = _enemy01;
        // This assignment is the search kind in effect for the first two searches.
        searchProps.searchKind = ENodeSearchKind.ClosestToPoint;
        searchProps.kindMask = (int)ETacticalPointKind.Shelter + (int)ETacticalPointKind.None;
        searchProps.searchPredicate = (TacticalPointItem item, NodeSearchProperties props) =>
        {
            Vector3 diff = props.point - (item.node.GetWorldPosition() + item.offset);
            float range = props.range;

			return range * range >= diff.x * diff.x + diff.z * diff.z;
		};

		_enemy01.MiniGameData.SetCurrentNode(allNodes[3]);
		searchProps.searcher = _enemy01;
		searchProps.point = minigame.WorldPos(new Vector2(220f, 10f));
		searchProps.range = 1f;
		CheckTacticalPointSearch(searchProps, minigame, null); // в радиусе никого нет
		searchProps.range = 5f;
		CheckTacticalPointSearch(searchProps, minigame, allNodes[1]);
		_enemy01.MiniGameData.SetCurrentNode(allNodes[1]);
		// Closest now ranks the survivors by distance from the searcher on node 1 rather than from
		// the point.
		searchProps.searchKind = ENodeSearchKind.Closest; // включение ближайшего
        searchProps.point = minigame.WorldPos(new Vector2(-70f, 20f));
		searchProps.range = 5f; // в радиус попадает только 4й
		CheckTacticalPointSearch(searchProps, minigame, allNodes[4]);
        searchProps.range = 9f; // в радиус попадают 4й и 3й
        // With nodes 3 and 4 both inside the range, Closest expects node 3. It is one link from
        // node 1, while node 4 is reached only through node 3 or through nodes 2 and 5.
        CheckTacticalPointSearch(searchProps, minigame, allNodes[3]);
	}


	/// <summary>
	/// Tests FindTacticalPointPathFillData with reservation on a single base point. The search must
	/// reserve the slot for the searcher, record the point and slot ids in MiniGameData, and set a
	/// Target whose path runs node 0 then the slot. With excludeDestinationCenterFromPath the node
	/// is dropped and the path is just the slot.
	/// </summary>
	[Test]
	public void SimpleSearchReserveTargetCreationMiniGameDataFillTest()
	{
        List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(4f, 0f), Id = 0 }
		};

        WaypointNode[] allNodes = restructuredNodes.ToArray();

        foreach (WaypointNode node in allNodes)
        {
            node.Init(_positionProvider);
        }

        allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };

		MiniGame minigame = CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);
		NodeSearchProperties searchProps = new NodeSearchProperties();
		WaypointNode firstWaypointNode = minigame.GetWaypointNode(0);
        // Both Position and SetPosition are used here; the later call places the searcher at node
        // 0's world position.
        _enemy01.Position = new Vector3(1f, 0f, 0f);
		_enemy01.MiniGameData.SetCurrentNode(firstWaypointNode);
		_enemy01.SetPosition(firstWaypointNode.GetWorldPosition());
		searchProps.searcher = _enemy01;
        TacticalPointSlot baseSlot = allNodes[0].TacticalPoint.GetSlot(0);

        CheckTacticalPointSearchFillReserve(searchProps, minigame, allNodes[0], baseSlot, _enemy01, new IWalkable[] { allNodes[0], baseSlot });
		Assert.IsTrue(baseSlot.IsReservedFor(_enemy01));
        // The reservation and Target are cleared, so the second search has to make both anew.
        baseSlot.FreeReserved(_enemy01);
		searchProps.excludeDestinationCenterFromPath = true;
		_enemy01.MiniGameData.Target = null;
		CheckTacticalPointSearchFillReserve(searchProps, minigame, allNodes[0], baseSlot, _enemy01, new IWalkable[] { baseSlot });
		Assert.IsTrue(baseSlot.IsReservedFor(_enemy01));
		Assert.IsTrue(_enemy01.MiniGameData.Target != null);
	}


    /// <summary>
    /// Tests reservation against the searcher's own occupancy on one shelter. While the searcher
    /// sits in the slot, a default search returns null and leaves Target null. After detaching, the
    /// search finds and reserves the slot again. With includeSelfOccupied it returns the node and
    /// the held slot without reserving it or setting a Target.
    /// </summary>
    [Test]
    public void SimpleSearchReserveTargetCreationMiniGameDataFillSeflOccupiedTest()
    {
        List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(4f, 0f), Id = 0 }
		};

        WaypointNode[] allNodes = restructuredNodes.ToArray();
        
        foreach (WaypointNode node in allNodes)
        {
            node.Init(_positionProvider);
        }         

        allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };
        
		MiniGame minigame = CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);
		NodeSearchProperties searchProps = new NodeSearchProperties();
		WaypointNode firstWaypointNode = minigame.GetWaypointNode(0);
		_enemy01.Position = new Vector3(1f, 0f, 0f);
		_enemy01.MiniGameData.SetCurrentNode(firstWaypointNode);
		_enemy01.SetPosition(firstWaypointNode.GetWorldPosition());
		searchProps.searcher = _enemy01;
		searchProps.kindMask = (int)ETacticalPointKind.Shelter;
		TacticalPointSlot shelterSlot = allNodes[0].TacticalPoint.GetSlot(0);

        CheckTacticalPointSearchFillReserve(searchProps, minigame, allNodes[0], shelterSlot, _enemy01, new IWalkable[] { allNodes[0], shelterSlot });
        Assert.IsTrue(shelterSlot.IsReservedFor(_enemy01));
        // The attach happens while the slot is still reserved for the same character.
        shelterSlot.Attach(_enemy01);
		CheckTacticalPointSearchFillReserve(searchProps, minigame, null, null, _enemy01, null);
		Assert.IsTrue(_enemy01.MiniGameData.Target == null);

        shelterSlot.Detach(_enemy01);
		CheckTacticalPointSearchFillReserve(searchProps, minigame, allNodes[0], shelterSlot, _enemy01, new IWalkable[] { allNodes[0], shelterSlot });
        Assert.IsTrue(shelterSlot.IsReservedFor(_enemy01));
        Assert.IsTrue(_enemy01.MiniGameData.Target != null);

        shelterSlot.Attach(_enemy01);
		searchProps.includeSelfOccupied = true;
		CheckTacticalPointSearchFillReserve(searchProps, minigame, allNodes[0], shelterSlot, _enemy01, new IWalkable[] { allNodes[0], shelterSlot });
		Assert.IsTrue(!shelterSlot.IsReservedFor(_enemy01));
        Assert.IsTrue(_enemy01.MiniGameData.Target == null);
    }


    /// <summary>
    /// A multi-step reservation run over a chain 0-1-2: a base point at node 0, a two-slot shelter
    /// at node 1 and a third point at node 2. enemy02 holds shelter slot 0 from the start. Each
    /// step changes slot kinds, the searcher's node or the flags. It then checks the returned node,
    /// the reserved slot, the path stored in Target, and that earlier reservations were released.
    /// </summary>
    [Test]
    public void ComplexSearchReserveTargetCreationMiniGameDataFillTest()
    {
        List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(4f, 0f), Id = 0 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 1 },
			new WaypointNode() { position = new Vector2(2f, 0f), Id = 2 }
		};

        WaypointNode[] allNodes = restructuredNodes.ToArray();
        
        foreach (WaypointNode node in allNodes)
        {
            node.Init(_positionProvider);
        }

		allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
        allNodes[0].LinkWith(allNodes[1], 1f);
        allNodes[1].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContext2SlotsUnitTest" };
        allNodes[1].LinkWith(allNodes[2], 1f);
        allNodes[2].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/CheckPointContextUnitTest" };

		MiniGame minigame = CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { _enemy01 }, _pathfinder);
		NodeSearchProperties searchProps = new NodeSearchProperties();
		WaypointNode firstWaypointNode = minigame.GetWaypointNode(0);
		_enemy01.Position = new Vector3(1f, 0f, 0f);
		_enemy01.MiniGameData.SetCurrentNode(firstWaypointNode);
		_enemy01.SetPosition(firstWaypointNode.GetWorldPosition());
        Character enemy02 = TestHelper.CreateEnemyCharacter("1st", 15, 10, 10, 10);
        // Slot 0 is taken, so shelter slot 1 is the only one the searcher can get at node 1.
        TacticalPointSlot shelterFirstSlot = allNodes[1].TacticalPoint.GetSlot(0);
        Assert.IsTrue(shelterFirstSlot.Attach(enemy02));
        searchProps.searcher = _enemy01;
		searchProps.kindMask = (int)ETacticalPointKind.Shelter;

		TacticalPointSlot shelterSecondSlot = allNodes[1].TacticalPoint.GetSlot(1);
        // Slot 1 is set to Primary against a Secondary mask, so no shelter slot qualifies: nothing
        // is found and no path is stored.
        shelterSecondSlot.Kind = ETacticalPointSlotKind.Primary;
        searchProps.slotKindMask = (int)ETacticalPointSlotKind.Secondary;
		CheckTacticalPointSearchFillReserve(searchProps, minigame, null, null, _enemy01, null);

		shelterSecondSlot.Kind = ETacticalPointSlotKind.Secondary;
		// The path from node 0 runs node 0, node 1, then the slot.
		CheckTacticalPointSearchFillReserve(searchProps, minigame, allNodes[1], shelterSecondSlot, _enemy01, new IWalkable[] { allNodes[0], allNodes[1], shelterSecondSlot });
        // The Target's hash is kept so later steps can tell whether the same target came back or a
        // different one was made.
        int firstTargetHashCode = _enemy01.MiniGameData.Target.GetHashCode();
		// проверим, если найден свободный слот, и затем его пробуем заново найти, вернута ли та же самая цель
        CheckTacticalPointSearchFillReserve(searchProps, minigame, allNodes[1], shelterSecondSlot, _enemy01, new IWalkable[] { allNodes[0], allNodes[1], shelterSecondSlot });
		Assert.AreEqual(firstTargetHashCode, _enemy01.MiniGameData.Target.GetHashCode());

		// The searcher moves to node 2 while the reservation of shelter slot 1 is still in place.
		_enemy01.MiniGameData.SetCurrentNode(allNodes[2]);
		_enemy01.SetPosition(allNodes[2].GetWorldPosition());
        // Base points are admitted and only Primary slots match. Shelter slot 1 (Secondary) no
        // longer qualifies, and base slot 0 does.
        searchProps.kindMask |= (int)ETacticalPointKind.None;
		searchProps.slotKindMask = (int)ETacticalPointSlotKind.Primary;
        TacticalPointSlot baseFirstSlot = allNodes[0].TacticalPoint.GetSlot(0);
        baseFirstSlot.Kind = ETacticalPointSlotKind.Primary;
		Assert.IsTrue(shelterSecondSlot.IsReservedFor(_enemy01));
		// The path runs from node 2 back through node 1 to node 0 and its slot 0.
		CheckTacticalPointSearchFillReserve(searchProps, minigame, allNodes[0], baseFirstSlot, _enemy01, new IWalkable[] { allNodes[2], allNodes[1], allNodes[0], baseFirstSlot });
		// проверим, отменилась ли бронь и были ли покрыты 2 критерия поиска
		Assert.AreNotEqual(firstTargetHashCode, _enemy01.MiniGameData.Target.GetHashCode()); // цели разные
		// Choosing a new point releases the reservation on the old one.
		Assert.IsNotTrue(shelterSecondSlot.IsReservedFor(_enemy01));
		Assert.IsTrue(baseFirstSlot.IsReservedFor(_enemy01));

		// проверим вернётся ли null если нужный слот занят
		shelterSecondSlot.Kind = ETacticalPointSlotKind.Primary;
		// With shelter slot 1 now Primary and the mask Secondary, the test expects nothing to
		// qualify. The failed search must clear Target and release base slot 0.
		Assert.IsTrue(_enemy01.MiniGameData.Target != null);
		searchProps.slotKindMask = (int)ETacticalPointSlotKind.Secondary;
		Assert.IsTrue(baseFirstSlot.IsReservedFor(_enemy01));
        CheckTacticalPointSearchFillReserve(searchProps, minigame, null, null, _enemy01, null);
        Assert.IsTrue(_enemy01.MiniGameData.Target == null); // цель не найдена
		Assert.IsNotTrue(baseFirstSlot.IsReservedFor(_enemy01));

		// проверим исключение конечной точки из пути и отмены брони
		baseFirstSlot = allNodes[0].TacticalPoint.GetSlot(0);
		baseFirstSlot.Kind = ETacticalPointSlotKind.Primary;
		shelterSecondSlot.Kind = ETacticalPointSlotKind.Secondary;
		shelterFirstSlot.Kind = ETacticalPointSlotKind.Secondary;
		searchProps.slotKindMask = (int)ETacticalPointSlotKind.Primary;
		// Dropping the destination centre gives the path node 2, node 1, slot; node 0 itself is
		// left out.
		searchProps.excludeDestinationCenterFromPath = true;
        CheckTacticalPointSearchFillReserve(searchProps, minigame, allNodes[0], baseFirstSlot, _enemy01, new IWalkable[] { allNodes[2], allNodes[1], baseFirstSlot });
		Assert.IsTrue(_enemy01.MiniGameData.Target != null);
		Assert.IsTrue(baseFirstSlot.IsReservedFor(_enemy01));

        Character enemy03 = TestHelper.CreateEnemyCharacter("roger", 15, 10, 10, 10);
        // The reservation is released first so that FindSlotForCharacter can hand a base slot to
        // enemy03. After that the test expects no Primary slot left for the searcher.
        baseFirstSlot.FreeReserved(_enemy01);
        TacticalPointSlot baseSecondSlot = allNodes[0].TacticalPoint.FindSlotForCharacter(enemy03, (int)ETacticalPointSlotKind.Primary + (int)ETacticalPointSlotKind.Secondary);
        Assert.IsTrue(baseSecondSlot.Attach(enemy03));
		CheckTacticalPointSearchFillReserve(searchProps, minigame, null, null, _enemy01, null); // все слоты заняты
        Assert.IsTrue(_enemy01.MiniGameData.Target == null);
		Assert.IsNotTrue(baseFirstSlot.IsReservedFor(_enemy01));

        searchProps.includeOccupied = true;
        // includeOccupied with reserveSlot false: node 0 and slot 0 come back with a Target path,
        // but no reservation is made. The helper checks this through its reserveSlot branch.
        CheckTacticalPointSearchFillReserve(searchProps, minigame, allNodes[0], baseFirstSlot, _enemy01, new IWalkable[] { allNodes[2], allNodes[1], baseFirstSlot }, false, false);
        Assert.IsTrue(_enemy01.MiniGameData.Target != null);
		Assert.IsNotTrue(baseFirstSlot.IsReservedFor(_enemy01));

		_enemy01.MiniGameData.SetCurrentNode(firstWaypointNode);
		_enemy01.SetPosition(firstWaypointNode.GetWorldPosition());
		searchProps.slotKindMask = (int)ETacticalPointSlotKind.Secondary;
		// inSlotAttachable points the search at the slot enemy02 holds on node 1. From node 0,
		// with the destination centre excluded, the path is node 0 then that slot.
		searchProps.inSlotAttachable = enemy02;
		CheckTacticalPointSearchFillReserve(searchProps, minigame, allNodes[1], shelterFirstSlot, _enemy01, new IWalkable[] { allNodes[0], shelterFirstSlot }, false, false);
		Assert.IsTrue(_enemy01.MiniGameData.Target != null);
		Assert.IsNotTrue(baseFirstSlot.IsReservedFor(_enemy01));

		// enemy03 holds a base slot, which a Shelter-only mask excludes, so the search returns
		// null and Target is cleared.
		searchProps.inSlotAttachable = enemy03;
		baseSecondSlot.Kind = ETacticalPointSlotKind.Primary;
		searchProps.kindMask = (int)ETacticalPointKind.Shelter;
        CheckTacticalPointSearchFillReserve(searchProps, minigame, null, null, _enemy01, null); // все слоты заняты
        Assert.IsTrue(_enemy01.MiniGameData.Target == null);
	}


	/// <summary>
	/// Builds a six-node graph: base points at nodes 0 (400,0) and 3 (-200,-100), shelters at nodes
	/// 1 (200,0) and 4 (-50,100), and plain nodes 2 (150,200) and 5 (-50,500). Links 0-1, 1-2 and
	/// 2-5 are always made. Unless simple is true, links 1-3, 3-4 and 5-4 are added; without them
	/// nodes 3 and 4 have no link to the rest.
	/// </summary>
	public static MiniGame CreateStandardMiniGameWithGraph(Character enemy, IWorldPositionProvider positionProvider, NodesPathfinder pathfinder, bool simple = false)
	{
		List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(400f, 0f), Id = 0 },
			new WaypointNode() { position = new Vector2(200f, 0f), Id = 1 },
			new WaypointNode() { position = new Vector2(150f, 200f), Id = 2 },
			new WaypointNode() { position = new Vector2(-200f, -100f), Id = 3 },
			new WaypointNode() { position = new Vector2(-50f, 100f), Id = 4 },
			new WaypointNode() { position = new Vector2(-50f, 500f), Id = 5 }
		};

		WaypointNode[] allNodes = restructuredNodes.ToArray();
		
		foreach (WaypointNode node in allNodes)
		{
			node.Init(positionProvider);
		}

		allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
		allNodes[0].LinkWith(allNodes[1], 1f);
		allNodes[1].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };
		allNodes[1].LinkWith(allNodes[2], 1f);
		allNodes[3].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
        if (!simple) allNodes[1].LinkWith(allNodes[3], 0f); // не рекомендуется смена порядка во избежании нарушения связей 
		allNodes[4].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };
        if (!simple) allNodes[3].LinkWith(allNodes[4], 1f);
		allNodes[2].LinkWith(allNodes[5], 1f);
        if (!simple) allNodes[5].LinkWith(allNodes[4], 1f);

        return CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { enemy }, pathfinder);
	}


	/// <summary>
	/// Builds a five-node chain 0-1-2-3-4 with the same positions and points as the first five
	/// nodes of the standard graph. Node 4's shelter is reachable only through node 3.
	/// </summary>
	public static MiniGame CreateSimpledMiniGameWithGraph(Character enemy, IWorldPositionProvider positionProvider, NodesPathfinder pathfinder)
	{
		List<WaypointNode> restructuredNodes = new List<WaypointNode>() {
			new WaypointNode() { position = new Vector2(400f, 0f), Id = 0 },
			new WaypointNode() { position = new Vector2(200f, 0f), Id = 1 },
			new WaypointNode() { position = new Vector2(150f, 200f), Id = 2 },
			new WaypointNode() { position = new Vector2(-200f, -100f), Id = 3 },
			new WaypointNode() { position = new Vector2(-50f, 100f), Id = 4 }
		};

		WaypointNode[] allNodes = restructuredNodes.ToArray();
		
		foreach (WaypointNode node in allNodes)
		{
			node.Init(positionProvider);
		}

		allNodes[0].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
		allNodes[0].LinkWith(allNodes[1], 1f);
		allNodes[1].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };
		allNodes[1].LinkWith(allNodes[2], 1f);
		allNodes[3].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/BaseTacticalPointContextUnitTest" };
		allNodes[2].LinkWith(allNodes[3], 1f);
		allNodes[4].tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "Database/System/TacticalPoints/Model/UnitTestContexts/ShelterContextUnitTest" };
		allNodes[3].LinkWith(allNodes[4], 1f);

		return CreateMinigameWithTacticalPointsCheckEnumerationInitCharacter(restructuredNodes, new Character[] { enemy }, pathfinder);
	}


	/// <summary>
	/// Runs FindTacticalPointPathFillData and checks what it left on the reserver's MiniGameData.
	/// checkResult is the expected node. With notEqualButDataIsCorrect the result must differ, and
	/// checkResult is used for the data checks instead. The id and reservation checks run only when
	/// both reservedSlot and checkResult are non-null. A null path requires Target to be null. A
	/// non-null path needs a non-null reservedSlot, since its last element is compared with it.
	/// </summary>
	private static void CheckTacticalPointSearchFillReserve(NodeSearchProperties searchProps, IMiniGameRequestable requestable, WaypointNode checkResult, TacticalPointSlot reservedSlot, Character reserver, IWalkable[] path, bool notEqualButDataIsCorrect = false, bool reserveSlot = true)
	{
		WaypointNode result = requestable.FindTacticalPointPathFillData(searchProps, reserveSlot);

		if (!notEqualButDataIsCorrect)
		{
            // This is a reference comparison, so the expected node must be the same instance the
            // test put in the node list.
            Assert.IsTrue(result == checkResult);
		}
		else
		{
			Assert.IsTrue(result != checkResult);
			result = checkResult;
		}

		MiniGameData data = reserver.MiniGameData;

		if (reservedSlot != null && checkResult != null)
		{
			// result equals checkResult here, either by the assertion above or by the
			// substitution.
			TacticalPoint tp = result.TacticalPoint;

			Assert.AreEqual(data.TacticalPointId, tp.Id);

			// TacticalPoint.IsReservedFor returns the slot reserved for the character, or null.
			// TacticalPointSlot.IsReservedFor, by contrast, is used in the tests as a bool.
			TacticalPointSlot actualReservedSlot = tp.IsReservedFor(reserver);

			// includeSelfOccupied is checked first, so reserveSlot is not looked at in that case.
			// The character must then be attached to reservedSlot.
			if (searchProps.includeSelfOccupied)
			{
				Assert.IsTrue(tp.IsAttached(reserver) == reservedSlot);
            }
            else if (reserveSlot)
			{
                Assert.AreEqual(actualReservedSlot, reservedSlot);
            }
			else
			{
				// With reserveSlot false the search fills the ids but must reserve nothing.
				Assert.IsTrue(actualReservedSlot == null);
			}
			
			// Checked after any of the three branches, so the slot id must be recorded even when
			// nothing is reserved.
			Assert.AreEqual(data.SlotId, reservedSlot.SlotId);
		}

		// includeSelfOccupied always expects no Target, whatever path is passed. This matches the
		// self-occupied reserve test, where the searcher already sits in the slot.
		if (path == null || searchProps.includeSelfOccupied)
		{
			Assert.IsTrue(data.Target == null);
		}
		else
		{
			WalkableTarget transition = data.Target;

			Assert.IsNotNull(transition);

			int pathLength = transition.Path.Length;

			// Lengths are compared before the elements, so a longer or shorter path fails here
			// rather than on an index.
			Assert.AreEqual(pathLength, path.Length);

			for (int i = 0; i < pathLength; i++)
			{
				Assert.AreEqual(transition.Path[i], path[i]);
			}

			// The path checked here must end on reservedSlot itself, not just on its node.
			Assert.AreEqual(transition.Path[pathLength - 1], reservedSlot);
		}
	}


	/// <summary>
	/// Runs FindTacticalPointNode, asserts the node by reference and returns the slot the search
	/// reported, so tests can compare it with a specific slot. reservedSlot and reserver are
	/// optional. When reservedSlot is given, reserver must be given too and the result must be
	/// non-null, because both are dereferenced.
	/// </summary>
	private static TacticalPointSlot CheckTacticalPointSearch(NodeSearchProperties searchProps, IMiniGameRequestable requestable, WaypointNode checkResult, TacticalPointSlot reservedSlot = null, Character reserver = null)
	{
		TacticalPointSlot slot;
		WaypointNode result = requestable.FindTacticalPointNode(searchProps, out slot);

		// A null checkResult means the search must find nothing; the slot is then not checked.
		Assert.IsTrue(result == checkResult);

		if (reservedSlot != null)
		{
			MiniGameData data = reserver.MiniGameData;
			TacticalPoint tp = result.TacticalPoint;

			Assert.AreEqual(tp.IsReservedFor(reserver), reservedSlot);
			Assert.AreEqual(data.TacticalPointId, tp.Id);
			Assert.AreEqual(data.SlotId, reservedSlot.SlotId);
		}

		if (result != null)
		{
			TacticalPoint tp = result.TacticalPoint;

			// The reported slot must match the point's own lookup. That is the slot
			// inSlotAttachable is attached to when one is set, and otherwise FindSlotForCharacter
			// called with the searcher and the same slot mask and occupancy flags.
			Assert.IsTrue(slot == (searchProps.inSlotAttachable != null ? tp.IsAttached(searchProps.inSlotAttachable) : tp.FindSlotForCharacter(searchProps.searcher, searchProps.slotKindMask, searchProps.includeOccupied, searchProps.includeSelfOccupied)));
        }

		return slot;
	}
}
