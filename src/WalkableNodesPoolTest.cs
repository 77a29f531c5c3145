/*
 * Exercises WalkableNodesPool sizing, reuse and release. Retain hands out one node per walkable
 * and owner pair: asking again returns the same node without taking a slot, a new owner gets a new
 * node, and an exhausted pool returns null. Free(owner) gives back that owner's slots. Because
 * CheckNodeInited retains neighbours unless told not to, some expected free counts include those
 * extra nodes.
 */
using UnityEngine;
using NUnit.Framework;

[TestFixture]
public class WalkableNodesPoolTest : BaseTest
{
	private IWorldPositionProvider _positionProvider;

	[SetUp]
	public override void SetupTest()
	{
		base.SetupTest();

		_positionProvider = new WalkableNodeTest.DummyPositionProvider();
	}

	[Test]
	public void CreationTest()
	{
		int initialSize = 10;
		WalkableNodesPool.Init(initialSize);

		Assert.AreEqual(WalkableNodesPool.Size, initialSize);
		Assert.AreEqual(WalkableNodesPool.AvailableItemsCount, initialSize);

		initialSize = 5;
		// Re-initialising with a smaller size resets both the size and the free count to 5.
		WalkableNodesPool.Init(initialSize);

		Assert.AreEqual(WalkableNodesPool.Size, initialSize);
		Assert.AreEqual(WalkableNodesPool.AvailableItemsCount, initialSize);
	}

	[Test]
	public void WalkableNodeInitTest()
	{
		var start = new WaypointNode() { position = new Vector2(0.0f, 0.0f) };
		start.Init(_positionProvider);

		var destination = new WaypointNode() { position = new Vector2(1.0f, 0.0f) };
		destination.Init(_positionProvider);

		start.LinkWith(destination, 1.0f);

		WalkableNodesPool.Init(3);

		var node = WalkableNodesPool.Retain(destination, 0, null);
		WalkableNodeTest.CheckNodeInited(node, node, destination, 0, graphKind: EGraphKind.Bidriectional);

		var node1 = WalkableNodesPool.Retain(start, 0, node, false);
		WalkableNodeTest.CheckNodeInited(node1, node, start, 0, graphKind: EGraphKind.Bidriectional);

		// Same walkable under a new owner yields a node carrying owner id 1.
		var node2 = WalkableNodesPool.Retain(start, 1, node, false);
		WalkableNodeTest.CheckNodeInited(node2, node, start, 1, graphKind: EGraphKind.Bidriectional);
	}

	[Test]
	public void RetainedEqualityTest()
	{
		var start = new WaypointNode() { position = new Vector2(0.0f, 0.0f) };
		start.Init(_positionProvider);

		var destination = new WaypointNode() { position = new Vector2(1.0f, 0.0f) };
		destination.Init(_positionProvider);

		start.LinkWith(destination, 1.0f);

		WalkableNodesPool.Init(4);

		var node = WalkableNodesPool.Retain(destination, 0, null);
		WalkableNodeTest.CheckNodeInited(node, node, destination, 0, graphKind: EGraphKind.Bidriectional);

		// 4 slots minus destination and its neighbour start, which CheckNodeInited retained for
		// owner 0, leaves 2.
		Assert.AreEqual(WalkableNodesPool.AvailableItemsCount, 2);

		var node1 = WalkableNodesPool.Retain(destination, 0, null);
		WalkableNodeTest.CheckNodeInited(node1, node1, destination, 0, graphKind: EGraphKind.Bidriectional);

		Assert.AreEqual(node, node1);
		// The repeat retain for the same walkable and owner takes no slot.
		Assert.AreEqual(WalkableNodesPool.AvailableItemsCount, 2);

		var node2 = WalkableNodesPool.Retain(destination, 1, null);
		WalkableNodeTest.CheckNodeInited(node2, node2, destination, 1, graphKind: EGraphKind.Bidriectional);

		Assert.AreNotEqual(node, node2);
		// Owner 1 takes two slots: destination, and start through CheckNodeInited.
		Assert.AreEqual(WalkableNodesPool.AvailableItemsCount, 0);

		var node3 = WalkableNodesPool.Retain(start, 0, node, false);
		WalkableNodeTest.CheckNodeInited(node3, node, start, 0, graphKind: EGraphKind.Bidriectional);

		Assert.AreNotEqual(node, node3);
		// start for owner 0 was already retained by the first adjacent check, so no slot is used
		// and the free count stays 0.
		Assert.AreEqual(WalkableNodesPool.AvailableItemsCount, 0);
	}

	[Test]
	public void RetainedLimitAndFreeTest()
	{
		var a = new WaypointNode() { position = new Vector2(0.0f, 0.0f) };
		a.Init(_positionProvider);

		var b = new WaypointNode() { position = new Vector2(1.0f, 0.0f) };
		b.Init(_positionProvider);

		var c = new WaypointNode() { position = new Vector2(-1.0f, 0.0f) };
		c.Init(_positionProvider);

		var d = new WaypointNode() { position = new Vector2(0.0f, 1.0f) };
		d.Init(_positionProvider);

		a.LinkWith(b, 1.0f);
		b.LinkWith(c, 1.0f);
		c.LinkWith(d, 1.0f);

		WalkableNodesPool.Init(3);

		Assert.AreEqual(WalkableNodesPool.AvailableItemsCount, 3);

		var node = WalkableNodesPool.Retain(c, 0, null);
		// checkAdjacent is false here, so only explicit retains use slots: 3 - 1 = 2.
		WalkableNodeTest.CheckNodeInited(node, node, c, 0, false, EGraphKind.Bidriectional);

		Assert.AreEqual(WalkableNodesPool.AvailableItemsCount, 2);

		var node1 = WalkableNodesPool.Retain(b, 0, node, false);
		// Assigns a pooled parent; node1 is still checked as fresh below, since only node's costs
		// change.
		node.Parent = node1;

		Assert.AreEqual(node.Parent, node1);

		WalkableNodeTest.CheckNodeInited(node1, node, b, 0, false, EGraphKind.Bidriectional);

		Assert.AreEqual(WalkableNodesPool.AvailableItemsCount, 1);

		// c is already held for owner 0, yet owner 1 gets its own node, which fills the pool.
		var node2 = WalkableNodesPool.Retain(c, 1, node, false);
		WalkableNodeTest.CheckNodeInited(node2, node, c, 1, false, EGraphKind.Bidriectional);

		Assert.AreEqual(WalkableNodesPool.AvailableItemsCount, 0);

		var failedNode = WalkableNodesPool.Retain(d, 1, node, false);

		Assert.IsTrue(failedNode == null);
		Assert.AreEqual(WalkableNodesPool.AvailableItemsCount, 0);

		// Releases owner 0's two nodes, c and b, leaving owner 1's c in use: 0 + 2 = 2.
		WalkableNodesPool.Free(0);

		Assert.AreEqual(WalkableNodesPool.AvailableItemsCount, 2);

		failedNode = WalkableNodesPool.Retain(d, 1, node, false);

		Assert.IsTrue(failedNode != null);
		// Owner 1's live node stays in the used range and is not handed out again.
		Assert.AreNotEqual(failedNode, node2);
		WalkableNodeTest.CheckNodeInited(failedNode, node, d, 1, false, EGraphKind.Bidriectional);

		Assert.AreEqual(WalkableNodesPool.AvailableItemsCount, 1);

		var node3 = WalkableNodesPool.Retain(c, 3, node, false);

		Assert.IsTrue(node3 != null);
		WalkableNodeTest.CheckNodeInited(node3, node, c, 3, false, EGraphKind.Bidriectional);

		Assert.AreEqual(WalkableNodesPool.AvailableItemsCount, 0);

		// Owner 5 is new and no slot is free, so Retain returns null.
		var node4 = WalkableNodesPool.Retain(b, 5, node, false);

		Assert.IsTrue(node4 == null);
		Assert.AreEqual(WalkableNodesPool.AvailableItemsCount, 0);
	}
}
