/*
 * Checks WalkableNode on its own and against WaypointNode graphs: fresh and reset state, the costs
 * and links set up by Init or by the pool, and how GraphKind selects adjacent links.
 * CheckNodeInited and CheckWalkableWithWaypoint are shared helpers, and PathfindingTest and
 * WalkableNodesPoolTest also call CheckNodeInited. Its adjacent check retains a pooled node for
 * each neighbour, which uses up pool slots unless it is turned off.
 */
using UnityEngine;
using NUnit.Framework;

[TestFixture]
public class WalkableNodeTest : BaseTest
{
	public class DummyPositionProvider : IWorldPositionProvider
	{
		public Vector3 WorldPos(Vector2 localPos)
		{
			// Local y becomes world z, so world distances equal the 2D distances between the local
			// points.
			return new Vector3(localPos.x, 0, localPos.y);
		}
	}

	private IWorldPositionProvider _positionProvider;

	[SetUp]
	public override void SetupTest()
	{
		base.SetupTest();

		_positionProvider = new DummyPositionProvider();
	}

	[Test]
	public void CreationTest()
	{
		var node = new WalkableNode();

		Assert.IsTrue(Mathf.Approximately(node.TotalCost, 0));
		Assert.IsTrue(Mathf.Approximately(node.PathMovementCost, 0));
		Assert.IsTrue(Mathf.Approximately(node.DestinationMovementCost, 0));
		// A node without a walkable reports no neighbours, and GetAdjacent returns null without
		// going to the pool.
		Assert.IsTrue(node.Destination == null);
		Assert.IsTrue(node.Walkable == null);
		Assert.IsTrue(node.Parent == null);
		Assert.AreEqual(node.GetAdjacentCount(), 0);
		Assert.IsTrue(node.GetAdjacent(0) == null);
		Assert.IsTrue(Mathf.Approximately((node.GetWorldPosition() - Vector3.zero).magnitude, 0));
		Assert.AreEqual(node.IsObstalce, false);
		Assert.AreEqual(node.OwnerId, int.MinValue);
		Assert.AreEqual(node.GraphKind, EGraphKind.Bidriectional);
	}

	[Test]
	public void ResetTest()
	{
		var node2 = new WalkableNode();

		var node = new WalkableNode();
		// node2 has no walkable, so both positions read as zero and the derived PathMovementCost
		// is 0 until the explicit values below overwrite it.
		node.Parent = node2;
		node.TotalCost = 100.0f;
		node.PathMovementCost = 250.0f;
		node.DestinationMovementCost = 50.0f;
		node.IsObstalce = true;
		node.GraphKind = EGraphKind.Forward;
		node.OwnerId = 10;
		node.ResetNode();

		Assert.IsTrue(node.Parent == null);
		Assert.IsTrue(Mathf.Approximately(node.TotalCost, 0));
		Assert.IsTrue(Mathf.Approximately(node.PathMovementCost, 0));
		Assert.IsTrue(Mathf.Approximately(node.DestinationMovementCost, 0));
		Assert.AreEqual(node.OwnerId, int.MinValue);
		Assert.AreEqual(node.GraphKind, EGraphKind.Bidriectional);
	}

	[Test]
	public void InitWithWaypointNodeTest()
	{
		InitWaypointNodes(EGraphKind.Bidriectional, _positionProvider, true);
	}

	[Test]
	public void InitWithWaypointNodeBidriectionalTest()
	{
		InitWaypointNodes(EGraphKind.Bidriectional, _positionProvider);
	}

	[Test]
	public void InitWithWaypointNodeForwardTest()
	{
		InitWaypointNodes(EGraphKind.Forward, _positionProvider);
	}

	[Test]
	public void InitWithWaypointNodeBackwardTest()
	{
		InitWaypointNodes(EGraphKind.Backward, _positionProvider);
	}

	[Test]
	public void WaypointGraphKindNodeAdjacentTest()
	{
		var a = new WaypointNode() {position = new Vector2(0.0f, 0.0f)};
		a.Init(_positionProvider);
		a.Id = 0;

		var b = new WaypointNode() {position = new Vector2(1.0f, 0.0f)};
		b.Init(_positionProvider);
		b.Id = 1;
		a.LinkWith(b, 1.0f);

		var c = new WaypointNode() {position = new Vector2(0.0f, 1.0f)};
		c.Init(_positionProvider);
		c.Id = 2;
		c.LinkWith(a, 1.0f);

		var destination = WalkableNodesPool.Retain(b, 0, null);
		// Set after Retain, which hands back Bidriectional. The later start.GetAdjacent(0) returns
		// this same pooled node and overwrites its kind with Forward.
		destination.GraphKind = EGraphKind.Backward;
		CheckNodeInited(destination, destination, b, 0, graphKind: EGraphKind.Backward);

		var start = WalkableNodesPool.Retain(a, 0, destination, false);
		start.GraphKind = EGraphKind.Forward;
		CheckNodeInited(start, destination, a, 0, graphKind: EGraphKind.Forward);

		// Under Forward, a has one neighbour, b; c, which called LinkWith on a, is not counted.
		Assert.AreEqual(start.GetAdjacentCount(), 1);
		Assert.AreEqual(start.GetAdjacent(0).GraphKind, start.GraphKind);
		Assert.AreEqual(start.GetAdjacent(0), destination);
	}

	#region helpers

	private static void InitWaypointNodes(EGraphKind graphKind, IWorldPositionProvider positionProvider, bool noGraphKind = false)
	{
		var a = new WaypointNode() { position = new Vector2(0.0f, 0.0f) };
		a.Init(positionProvider);

		var b = new WaypointNode() { position = new Vector2(1.0f, 0.0f) };
		b.Init(positionProvider);

		a.LinkWith(b, 1.0f);

		var c = new WaypointNode() { position = new Vector2(0.0f, 1.0f) };
		c.Init(positionProvider);

		c.LinkWith(a, 1.0f);

		var node = new WalkableNode();
		// noGraphKind forces the default Bidriectional kind, whatever graphKind was passed.
		var checkedGraphKind = EGraphKind.Bidriectional;
		if (!noGraphKind)
			checkedGraphKind = graphKind;
		// node is its own destination, so its DestinationMovementCost is 0; node1 and node2 below
		// measure their distance to b.
		node.Init(b, node, 0, checkedGraphKind);

		CheckNodeInited(node, node, b, 0, true, checkedGraphKind);
		CheckWalkableWithWaypoint(node, node, b, 0);

		var node1 = new WalkableNode();
		node1.Init(a, node, 2, checkedGraphKind);

		CheckNodeInited(node1, node, a, 2, true, checkedGraphKind);
		CheckWalkableWithWaypoint(node1, node, a, 2);

		var node2 = new WalkableNode();
		node2.Init(c, node, 3, checkedGraphKind);

		CheckNodeInited(node2, node, c, 3, true, checkedGraphKind);
		CheckWalkableWithWaypoint(node2, node, c, 3);
	}

	private static void CheckWalkableWithWaypoint(WalkableNode node, WalkableNode destination, WaypointNode initiator, int onwerId = int.MinValue)
	{
		int initiatorNextCount = initiator.next.Count;
		int initiatorPrevCount = initiator.prev.Count;
		EGraphKind graphKind = node.GraphKind;
		// Bidriectional counts both link lists, Forward only next and Backward only prev.
		Assert.AreEqual(node.GetAdjacentCount(), graphKind == EGraphKind.Bidriectional ? initiatorNextCount + initiatorPrevCount :  graphKind == EGraphKind.Forward ? initiatorNextCount : initiatorPrevCount);

		for (int i = 0, iMax = node.GetAdjacentCount(); i < iMax; i++)
		{
			IWalkable nextWalkable;
			if (graphKind == EGraphKind.Bidriectional)
			{
				// Bidriectional lists next links first, then prev: with 2 next and 1 prev, i = 2
				// reads prev[0].
				nextWalkable = i > initiatorNextCount - 1 ? initiator.prev[i - initiatorNextCount].node : initiator.next[i].node;
			}
			else
			{
				nextWalkable = graphKind == EGraphKind.Forward ? initiator.next[i].node : initiator.prev[i].node;
			}

			WalkableNode nextNode = node.GetAdjacent(i);

			// Retain returns the node already held for this walkable and owner, so reference
			// equality shows that GetAdjacent went through the pool.
			Assert.IsTrue(nextNode == WalkableNodesPool.Retain(nextWalkable, onwerId, destination, destination == null));
			Assert.AreEqual(nextNode.GraphKind, node.GraphKind);
		}
	}

	public static void CheckNodeInited(WalkableNode node, WalkableNode destination, IWalkable initiator, int onwerId = int.MinValue, bool checkAdjacent = true, EGraphKind graphKind = EGraphKind.Bidriectional)
	{
		var wantedDestCost = (destination.GetWorldPosition() - node.GetWorldPosition()).magnitude;

		Assert.IsTrue(Mathf.Approximately(node.DestinationMovementCost, wantedDestCost));
		// A freshly initialised node has no path cost yet; only DestinationMovementCost is
		// derived.
		Assert.IsTrue(Mathf.Approximately(node.PathMovementCost, 0));
		Assert.IsTrue(Mathf.Approximately(node.TotalCost, 0));

		Assert.AreEqual(node.Destination, destination);
		Assert.AreEqual(node.GraphKind, graphKind);
		Assert.AreEqual(node.Walkable, initiator);
		Assert.IsTrue(node.Parent == null);
		Assert.IsTrue(Mathf.Approximately((node.GetWorldPosition() - initiator.GetWorldPosition()).magnitude, 0));
		Assert.AreEqual(node.IsObstalce, false);
		Assert.AreEqual(node.OwnerId, onwerId);
		Assert.AreEqual(node.GetAdjacentCount(), initiator.GetAdjacentCount(node.GraphKind));

		// checkAdjacent is part of the loop condition, so false skips every Retain the loop would
		// make and leaves the pool's free count alone.
		for (int i = 0, iMax = node.GetAdjacentCount(); i < iMax && checkAdjacent; i++)
			Assert.IsTrue(node.GetAdjacent(i) == WalkableNodesPool.Retain(initiator.GetAdjacent(i, node.GraphKind), onwerId, destination, destination == null));
	}

	#endregion
}
