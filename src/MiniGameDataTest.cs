/*
 * NUnit tests for MiniGameData that check construction, copying, the fallback rules of the node-id
 * helpers, and how SetCurrentNode and SetNextNode rewrite the segment fields. SetUp puts a dummy
 * position provider into a static field, and the graph test passes it to WaypointNode.Init. Tests
 * that need a real requestable build WaypointNode lists into a MiniGameContext and create a
 * MiniGame through BaseFactory. CheckMiniGameDataCreation holds the expected state of freshly
 * built data, and CheckDataEquality compares two instances field by field.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;

[TestFixture]
public class MiniGameDataTest : BaseTest
{
	[SetUp]
	public override void SetupTest()
	{
		base.SetupTest();
		// The field is static, so every test gets a new provider here rather than sharing one
		// across tests.
		MiniGameDataTest._positionProvider = new WalkableNodeTest.DummyPositionProvider();
	}

	[Test]
	public void EmptyCreationTest()
	{
		// With a null node, the helper takes its null branch, which expects CurrentNodeId and
		// NextNodeId of -1 and a zero NextNodePosition.
		MiniGameData data = new MiniGameData(null, -1, null);
		MiniGameDataTest.CheckMiniGameDataCreation(data, null, -1, null);
	}

	[Test]
	public void CreationWithMiniGameTest()
	{
		Vector2 zero = Vector2.zero;
		WaypointNode node = new WaypointNode
		{
			position = zero,
			Id = 1
		};
		MiniGameContext context = new MiniGameContext
		{
			allNodes = new List<WaypointNode>
			{
				node
			}
		};
		// The single-node context exists only so the factory can build a model to use as the
		// requestable.
		MiniGame model = BaseFactory<MiniGame, MiniGameView, MiniGameController, MiniGameContext, MiniGameHolder, MiniGame.Factory>.Instance.CreateModel(context);
		// Passing node Id 1 should set both CurrentNodeId and NextNodeId to 1, with
		// PassedSegmentPart at 1.
		MiniGameData data = new MiniGameData(model, 10, node);
		MiniGameDataTest.CheckMiniGameDataCreation(data, model, 10, node);
	}

	[Test]
	public void CopyConstructorTest()
	{
		Vector2 zero = Vector2.zero;
		WaypointNode node = new WaypointNode
		{
			position = zero,
			Id = 1
		};
		MiniGameContext context = new MiniGameContext
		{
			allNodes = new List<WaypointNode>
			{
				node
			}
		};
		MiniGame model = BaseFactory<MiniGame, MiniGameView, MiniGameController, MiniGameContext, MiniGameHolder, MiniGame.Factory>.Instance.CreateModel(context);
		MiniGameData miniGameData = new MiniGameData(model, 10, node);
		MiniGameDataTest.CheckMiniGameDataCreation(miniGameData, model, 10, node);
		// The copy constructor's output is checked against the source with CheckDataEquality.
		MiniGameData miniGameData2 = new MiniGameData(miniGameData);
		MiniGameDataTest.CheckDataEquality(miniGameData, miniGameData2);
	}

	/// <summary>
	/// Ints are cast to float for AreEqual, floats use Mathf.Approximately, and positions are equal
	/// when their difference has a near-zero magnitude. MiniGameRequestable is compared by
	/// reference.
	/// </summary>
	private static void CheckDataEquality(MiniGameData data, MiniGameData data2)
	{
		Assert.IsTrue(data.MiniGameRequestable == data2.MiniGameRequestable);
		Assert.AreEqual((float)data.MiniGameId, (float)data2.MiniGameId);
		Assert.AreEqual((float)data.CurrentNodeId, (float)data2.CurrentNodeId);
		Assert.AreEqual((float)data.NextNodeId, (float)data2.NextNodeId);
		Assert.AreEqual((float)data.PreviousNodeId, (float)data2.PreviousNodeId);
		Assert.AreEqual((float)data.SlotId, (float)data2.SlotId);
		Assert.AreEqual((float)data.TacticalPointId, (float)data2.TacticalPointId);
		Assert.IsTrue(Mathf.Approximately(data.PassedSegmentPart, data2.PassedSegmentPart));
		Assert.IsTrue(Mathf.Approximately(data.DistanceBetweenNodes, data2.DistanceBetweenNodes));
		Assert.IsTrue(Mathf.Approximately((data.NextNodePosition - data2.NextNodePosition).magnitude, 0f));
		Assert.IsTrue(Mathf.Approximately((data.PreviousNodePosition - data2.PreviousNodePosition).magnitude, 0f));
	}

	[Test]
	public void CreationWithMiniGameAndCharactersTest()
	{
		// The character count starts at zero, so the count of 2 after Update comes only from this
		// mini game's enemies.
		Assert.AreEqual((float)CharacterManager.instance.Entities().Count, 0f);
		// The graph is node 0 at the origin, node 1 at (1,0) with one enemy and a link to node 3,
		// node 2 at (-1,0) with one enemy and a link to node 0, and node 3 at (0,-1). That gives
		// two enemies in all.
		WaypointNode waypointNode = new WaypointNode
		{
			position = new Vector2(0f, 0f),
			Id = 0
		};
		waypointNode.Init(MiniGameDataTest._positionProvider);
		WaypointNode waypointNode2 = new WaypointNode
		{
			position = new Vector2(1f, 0f),
			Id = 1
		};
		waypointNode2.Init(MiniGameDataTest._positionProvider);
		waypointNode2.enemies.Add(new Enemy
		{
			delayTime = 0f,
			CharacterContext = TestHelper.CreateEnemyCharacterContext("drum", 15, 10, 10, 10)
		});
		WaypointNode waypointNode3 = new WaypointNode
		{
			position = new Vector2(-1f, 0f),
			Id = 2
		};
		waypointNode3.Init(MiniGameDataTest._positionProvider);
		waypointNode3.enemies.Add(new Enemy
		{
			delayTime = 0f,
			CharacterContext = TestHelper.CreateEnemyCharacterContext("viola", 15, 10, 10, 10)
		});
		waypointNode3.LinkWith(waypointNode, 1f);
		WaypointNode waypointNode4 = new WaypointNode
		{
			position = new Vector2(0f, -1f),
			Id = 3
		};
		waypointNode4.Init(MiniGameDataTest._positionProvider);
		waypointNode2.LinkWith(waypointNode4, 1f);
		MiniGameContext context = new MiniGameContext
		{
			allNodes = new List<WaypointNode>
			{
				waypointNode,
				waypointNode2,
				waypointNode3,
				waypointNode4
			}
		};
		// The manager is initialised through GeneralHelper here and finalised the same way at the
		// end of the test.
		GeneralHelper.InitIfFull(MiniGameManager.instance);
		MiniGameManager.instance.IsFreeSpace = false;
		MiniGame miniGame = BaseFactory<MiniGame, MiniGameView, MiniGameController, MiniGameContext, MiniGameHolder, MiniGame.Factory>.Instance.CreateModel(context);
		miniGame.IsUnitTest = true;
		miniGame.Direction = -Vector3.forward;
		// The update step of 10 is well past each enemy's delayTime of 0, and the count assertion
		// after it expects both enemies to exist as characters.
		miniGame.Update(10f);
		Assert.AreEqual((float)CharacterManager.instance.Entities().Count, 2f);
		// Character 0 is expected to start on node 1 and character 1 on node 2, which follows the
		// order of the nodes in allNodes. Each carries the game's Id as its MiniGameId.
		Character byId = CharacterManager.instance.GetById(0);
		MiniGameDataTest.CheckMiniGameDataCreation(byId.MiniGameData, miniGame, miniGame.Id, waypointNode2);
		byId = CharacterManager.instance.GetById(1);
		MiniGameDataTest.CheckMiniGameDataCreation(byId.MiniGameData, miniGame, miniGame.Id, waypointNode3);
		GeneralHelper.FiniIfNotFull(MiniGameManager.instance);
	}

	[Test]
	public void InitedNodeIdTest()
	{
		// The constructor sets current and next to node Id 1. Overwriting NextNodeId to 5 and
		// PreviousNodeId to 6 makes all three ids distinct.
		MiniGameData miniGameData = new MiniGameData(null, 10, new WaypointNode
		{
			Id = 1
		});
		miniGameData.NextNodeId = 5;
		miniGameData.PreviousNodeId = 6;
		// GetInitedNodeId falls back in the order current, next, previous, and returns -1 when all
		// three are -1.
		Assert.AreEqual(miniGameData.GetInitedNodeId(), miniGameData.CurrentNodeId);
		miniGameData.CurrentNodeId = -1;
		Assert.AreEqual(miniGameData.GetInitedNodeId(), miniGameData.NextNodeId);
		miniGameData.NextNodeId = -1;
		Assert.AreEqual(miniGameData.GetInitedNodeId(), miniGameData.PreviousNodeId);
		miniGameData.PreviousNodeId = -1;
		Assert.AreEqual(miniGameData.GetInitedNodeId(), -1f);
	}

	[Test]
	public void ClosestNodeIdTest()
	{
		MiniGameData miniGameData = new MiniGameData(null, 10, new WaypointNode
		{
			Id = 1
		});
		miniGameData.NextNodeId = 5;
		miniGameData.PreviousNodeId = 6;
		// PassedSegmentPart is still 1 from construction, so when current is cleared the next node
		// counts as closest. With both ends set, 0.3 picks previous and 0.5 picks next, so the
		// switch lies somewhere above 0.3 and at or below 0.5.
		Assert.AreEqual(miniGameData.GetClosestNodeId(), miniGameData.CurrentNodeId);
		miniGameData.CurrentNodeId = -1;
		Assert.AreEqual(miniGameData.GetClosestNodeId(), miniGameData.NextNodeId);
		miniGameData.NextNodeId = -1;
		Assert.AreEqual(miniGameData.GetClosestNodeId(), miniGameData.PreviousNodeId);
		miniGameData.PreviousNodeId = -1;
		Assert.AreEqual(miniGameData.GetClosestNodeId(), -1f);
		miniGameData.NextNodeId = 5;
		miniGameData.PreviousNodeId = 6;
		miniGameData.PassedSegmentPart = 0.3f;
		Assert.AreEqual(miniGameData.GetClosestNodeId(), miniGameData.PreviousNodeId);
		miniGameData.PassedSegmentPart = 0.5f;
		Assert.AreEqual(miniGameData.GetClosestNodeId(), miniGameData.NextNodeId);
	}

	[Test]
	public void FurthestNodeIdTest()
	{
		MiniGameData miniGameData = new MiniGameData(null, 10, new WaypointNode
		{
			Id = 1
		});
		miniGameData.NextNodeId = 5;
		miniGameData.PreviousNodeId = 6;
		// This mirrors the closest test. Current wins when set, then at part 1 previous is
		// furthest, then next, then -1. At 0.3 next is furthest, and at 0.5 previous is.
		Assert.AreEqual(miniGameData.GetFurthestNodeId(), miniGameData.CurrentNodeId);
		miniGameData.CurrentNodeId = -1;
		Assert.AreEqual(miniGameData.GetFurthestNodeId(), miniGameData.PreviousNodeId);
		miniGameData.PreviousNodeId = -1;
		Assert.AreEqual(miniGameData.GetFurthestNodeId(), miniGameData.NextNodeId);
		miniGameData.NextNodeId = -1;
		Assert.AreEqual(miniGameData.GetFurthestNodeId(), -1f);
		miniGameData.NextNodeId = 5;
		miniGameData.PreviousNodeId = 6;
		miniGameData.PassedSegmentPart = 0.3f;
		Assert.AreEqual(miniGameData.GetFurthestNodeId(), miniGameData.NextNodeId);
		miniGameData.PassedSegmentPart = 0.5f;
		Assert.AreEqual(miniGameData.GetFurthestNodeId(), miniGameData.PreviousNodeId);
	}

	[Test]
	public void SetCurrentNodeTest()
	{
		WaypointNode waypointNode = new WaypointNode
		{
			position = new Vector2(0f, 1f),
			Id = 3
		};
		// PreviousNodeId, PassedSegmentPart and DistanceBetweenNodes are set to non-default values
		// so the test can see SetCurrentNode reset them to -1, 1 and 0.
		MiniGameData miniGameData = new MiniGameData(null, 10, null);
		miniGameData.PreviousNodeId = 10;
		miniGameData.PassedSegmentPart = 0.5f;
		miniGameData.DistanceBetweenNodes = 84f;
		miniGameData.SetCurrentNode(waypointNode);
		Assert.AreEqual((float)miniGameData.CurrentNodeId, (float)waypointNode.Id);
		Assert.AreEqual((float)miniGameData.NextNodeId, (float)waypointNode.Id);
		Assert.IsTrue(Mathf.Approximately(miniGameData.DistanceBetweenNodes, 0f));
		Assert.AreEqual((float)miniGameData.PreviousNodeId, -1f);
		Assert.IsTrue(Mathf.Approximately((miniGameData.NextNodePosition - waypointNode.GetDummyWorldPosition()).magnitude, 0f));
		Assert.IsTrue(Mathf.Approximately(miniGameData.PassedSegmentPart, 1f));
		// A null node clears CurrentNodeId to -1.
		miniGameData.SetCurrentNode(null);
		Assert.AreEqual((float)miniGameData.CurrentNodeId, -1f);
	}

	[Test]
	public void SetNextNodeTest()
	{
		WaypointNode waypointNode = new WaypointNode
		{
			position = new Vector2(0f, 1f),
			Id = 3
		};
		WaypointNode waypointNode2 = new WaypointNode
		{
			position = new Vector2(2f, 0f),
			Id = 15
		};
		MiniGameData miniGameData = new MiniGameData(null, 10, null);
		miniGameData.SetCurrentNode(waypointNode);
		// PreviousNodeId is set to 10, yet after SetNextNode it becomes 3. The previous end is
		// taken from the former next node, not from the old previous id.
		miniGameData.PreviousNodeId = 10;
		Assert.IsTrue(Mathf.Approximately(miniGameData.DistanceBetweenNodes, 0f));
		Vector3 nextNodePosition = miniGameData.NextNodePosition;
		// PassedSegmentPart is set to 0.6 only so the test can show SetNextNode restarting it at
		// 0.
		miniGameData.PassedSegmentPart = 0.6f;
		miniGameData.SetNextNode(waypointNode2);
		// Moving onto a new segment clears the current node. The old next position becomes
		// PreviousNodePosition, and the distance is the length between the two ends.
		Assert.AreEqual((float)miniGameData.CurrentNodeId, -1f);
		Assert.AreEqual((float)miniGameData.PreviousNodeId, (float)waypointNode.Id);
		Assert.AreEqual((float)miniGameData.NextNodeId, (float)waypointNode2.Id);
		Assert.IsTrue(Mathf.Approximately((miniGameData.PreviousNodePosition - waypointNode.GetDummyWorldPosition()).magnitude, 0f));
		Assert.IsTrue(Mathf.Approximately((miniGameData.PreviousNodePosition - nextNodePosition).magnitude, 0f));
		Assert.IsTrue(Mathf.Approximately((miniGameData.NextNodePosition - waypointNode2.GetDummyWorldPosition()).magnitude, 0f));
		Assert.IsTrue(Mathf.Approximately(miniGameData.PassedSegmentPart, 0f));
		Assert.IsTrue(Mathf.Approximately(miniGameData.DistanceBetweenNodes, (miniGameData.NextNodePosition - miniGameData.PreviousNodePosition).magnitude));
	}

	/// <summary>
	/// This is the expected state of newly built data: PassedSegmentPart 1, previous, slot and
	/// tactical-point ids all -1, distance 0, zero previous position and no target. Current and
	/// next ids follow the node, or are -1 without one.
	/// </summary>
	private static void CheckMiniGameDataCreation(MiniGameData data, IMiniGameRequestable requestalbe, int miniGameId, IWalkable node)
	{
		Assert.IsNotNull(data);
		Assert.IsTrue(data.MiniGameRequestable == requestalbe);
		Assert.IsTrue(Mathf.Approximately(data.PassedSegmentPart, 1f));
		Assert.AreEqual((float)data.MiniGameId, (float)miniGameId);
		if (node == null)
		{
			Assert.AreEqual((float)data.CurrentNodeId, -1f);
			Assert.AreEqual(data.NextNodePosition, Vector3.zero);
			Assert.AreEqual((float)data.NextNodeId, -1f);
		}
		else
		{
			Assert.AreEqual((float)data.NextNodeId, (float)node.Id);
			Assert.AreEqual((float)data.CurrentNodeId, (float)node.Id);
			Assert.IsTrue(Mathf.Approximately((data.NextNodePosition - node.GetDummyWorldPosition()).magnitude, 0f));
		}
		Assert.AreEqual((float)data.PreviousNodeId, -1f);
		Assert.AreEqual((float)data.SlotId, -1f);
		Assert.AreEqual((float)data.TacticalPointId, -1f);
		Assert.IsTrue(Mathf.Approximately(data.DistanceBetweenNodes, 0f));
		Assert.AreEqual(data.PreviousNodePosition, Vector3.zero);
		Assert.IsTrue(data.Target == null);
	}

	/// <summary>
	/// This provider is shared by all nodes that a test initialises, and SetupTest replaces it
	/// before each test.
	/// </summary>
	private static IWorldPositionProvider _positionProvider;
}
