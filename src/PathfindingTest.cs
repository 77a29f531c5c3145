/*
 * Runs NodesPathfinder over small WaypointNode graphs. The position provider maps (x, y) to world
 * (x, 0, y), so each cost is a plain 2D distance. Every case goes through CheckPathfinding, which
 * retains destination and start from WalkableNodesPool, runs EstimatePath and compares the route
 * element by element. It then checks the pool's free count: equal to before when the search frees
 * its owner, and no higher when it doesn't. The graphs cover a single link, a search from the far
 * end of the links, no link, a single long route, and choices between routes of different lengths.
 */
using UnityEngine;
using NUnit.Framework;

[TestFixture]
public class PathfindingTest : BaseTest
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
		var pathfinder = new NodesPathfinder();
		Assert.IsNotNull(pathfinder);
	}

	[Test]
	public void SimplePathfindingTest()
	{
		var s = new WaypointNode() { position = new Vector2(0.0f, 0.0f) };
		s.Init(_positionProvider);

		var d = new WaypointNode() { position = new Vector2(1.0f, 0.0f) };
		d.Init(_positionProvider);

		s.LinkWith(d, 1.0f);

		var pathfinder = new NodesPathfinder();
		// With start excluded the route is just d; the second call asks for start too, which comes
		// first after the reversal.
		CheckPathfinding(pathfinder, 0, s, d, new IWalkable[] { d });
		CheckPathfinding(pathfinder, 0, s, d, new IWalkable[] { s, d }, true, true);

		// Leaves owner 0's nodes retained, so the pool's free count may only have dropped.
		CheckPathfinding(pathfinder, 0, s, d, new IWalkable[] { d }, false);
	}

	[Test]
	public void BackwardsPathfindingTest()
	{
		var s = new WaypointNode() { position = new Vector2(0.0f, 0.0f) };
		s.Init(_positionProvider);

		var m1 = new WaypointNode() { position = new Vector2(1.0f, 0.0f) };
		m1.Init(_positionProvider);

		s.LinkWith(m1, 1.0f);

		var m2 = new WaypointNode() { position = new Vector2(0.0f, 1.0f) };
		m2.Init(_positionProvider);

		m1.LinkWith(m2, 1.0f);

		var m3 = new WaypointNode() { position = new Vector2(2.0f, 2.0f) };
		m3.Init(_positionProvider);

		m1.LinkWith(m3, 1.0f);

		var d = new WaypointNode() { position = new Vector2(-1.0f, 0.0f) };
		d.Init(_positionProvider);

		m2.LinkWith(d, 1.0f);
		m3.LinkWith(d, 1.0f);

		var pathfinder = new NodesPathfinder();
		// Traced from d to s: m2 gets PathMovementCost 1.41 and TotalCost 2.41, against m3's 3.61
		// + 2.83 = 6.43, so m2 closes first. m1 then reaches 2.83 + 1 = 3.83 and keeps m3 at 3.61,
		// since 2.83 + 2.24 is more. s reaches 3.83 + 0 and closes before m3, giving m2, m1, s.
		CheckPathfinding(pathfinder, 0, d, s, new IWalkable[] { m2, m1, s });
	}

	[Test]
	public void NoPathTest()
	{
		var a = new WaypointNode() { position = new Vector2(0.0f, 0.0f) };
		a.Init(_positionProvider);

		var b = new WaypointNode() { position = new Vector2(1.0f, 0.0f) };
		b.Init(_positionProvider);

		var pathfinder = new NodesPathfinder();
		// a and b share no link, so the open list empties and both calls must return null.
		CheckPathfinding(pathfinder, 0, a, b, null);
		CheckPathfinding(pathfinder, 0, a, b, null, true, true);
	}

	[Test]
	public void ComplexPathfindingTest()
	{
		var m = new WaypointNode() { position = new Vector2(0.0f, 0.0f), Id = 0 };
		m.Init(_positionProvider);

		var a = new WaypointNode() { position = new Vector2(1.0f, 0.0f), Id = 1 };
		a.Init(_positionProvider);

		m.LinkWith(a, 1.0f);

		var b = new WaypointNode() { position = new Vector2(0.0f, 1.0f), Id = 2 };
		b.Init(_positionProvider);

		a.LinkWith(b, 1.0f);

		var c = new WaypointNode() { position = new Vector2(-1.0f, 0.0f), Id = 3 };
		c.Init(_positionProvider);

		b.LinkWith(c, 1.0f);

		var k = new WaypointNode() { position = new Vector2(1.0f, -1.0f), Id = 4 };
		k.Init(_positionProvider);

		a.LinkWith(k, 1.0f);

		var d = new WaypointNode() { position = new Vector2(-1.0f, -1.0f), Id = 5 };
		d.Init(_positionProvider);

		k.LinkWith(d, 1.0f);

		var e = new WaypointNode() { position = new Vector2(2.0f, -1.0f), Id = 6 };
		e.Init(_positionProvider);

		c.LinkWith(e, 1.0f);

		var f = new WaypointNode() { position = new Vector2(2.0f, 3.0f), Id = 7 };
		f.Init(_positionProvider);

		c.LinkWith(f, 1.0f);

		var g = new WaypointNode() { position = new Vector2(-2.0f, 3.0f), Id = 8 };
		g.Init(_positionProvider);

		f.LinkWith(g, 1.0f);

		var pathfinder = new NodesPathfinder();
		// g links only to f, and f only to c and g, so m, a, b, c, f, g is the only route; k, d
		// and e are side branches that must not appear in the result.
		CheckPathfinding(pathfinder, 0, m, g, new IWalkable[] { a, b, c, f, g });
		CheckPathfinding(pathfinder, 0, m, g, new IWalkable[] { m, a, b, c, f, g }, true, true);
	}

	[Test]
	public void OptimalPathTest()
	{
		var m = new WaypointNode() { position = new Vector2(0.0f, 0.0f) };
		m.Init(_positionProvider);

		var a = new WaypointNode() { position = new Vector2(0.5f, 0.0f) };
		a.Init(_positionProvider);

		m.LinkWith(a, 1.0f);

		var b = new WaypointNode() { position = new Vector2(1.0f, 0.0f) };
		b.Init(_positionProvider);

		a.LinkWith(b, 1.0f);

		var c = new WaypointNode() { position = new Vector2(0.0f, 1.0f) };
		c.Init(_positionProvider);

		b.LinkWith(c, 1.0f);

		var k = new WaypointNode() { position = new Vector2(10.0f, 0.0f) };
		k.Init(_positionProvider);

		c.LinkWith(k, 1.0f);

		var d = new WaypointNode() { position = new Vector2(1.0f, -1.0f) };
		d.Init(_positionProvider);

		b.LinkWith(d, 1.0f);

		var e = new WaypointNode() { position = new Vector2(-1.0f, -1.0f) };
		e.Init(_positionProvider);

		d.LinkWith(e, 1.0f);

		var f = new WaypointNode() { position = new Vector2(2.0f, -1.0f) };
		f.Init(_positionProvider);

		k.LinkWith(f, 1.0f);

		var g = new WaypointNode() { position = new Vector2(2.0f, 13.0f) };
		g.Init(_positionProvider);

		k.LinkWith(g, 1.0f);

		var h = new WaypointNode() { position = new Vector2(-2.0f, 3.0f) };
		h.Init(_positionProvider);

		g.LinkWith(h, 1.0f);

		var i = new WaypointNode() { position = new Vector2(0.5f, 3.0f) };
		i.Init(_positionProvider);

		e.LinkWith(i, 1.0f);
		i.LinkWith(h, 1.0f);

		var pathfinder = new NodesPathfinder();
		// The expected route measures 0.5 + 1 + 2 + 4.27 + 2.5 ≈ 10.27, against about 38.0 through
		// b, c, k, g, h, so the search must prefer the d branch over c.
		CheckPathfinding(pathfinder, 0, a, h, new IWalkable[] { b, d, e, i, h });
		CheckPathfinding(pathfinder, 0, a, h, new IWalkable[] { a, b, d, e, i, h }, true, true);
	}

	[Test]
	public void FuzzyOptimalPathTest()
	{
		var m = new WaypointNode() { position = new Vector2(0.0f, 0.0f), Id = 0 };
		m.Init(_positionProvider);

		var a = new WaypointNode() { position = new Vector2(1.0f, 0.0f), Id = 1 };
		a.Init(_positionProvider);
		a.tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "zzz" };

		var b = new WaypointNode() { position = new Vector2(-1.0f, 0.0f), Id = 2 };
		b.Init(_positionProvider);
		b.tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "aaa" };

		m.LinkWith(b, 1.0f);

		var c = new WaypointNode() { position = new Vector2(0.0f, -1.0f), Id = 3 };
		c.Init(_positionProvider);

		c.LinkWith(a, 1.0f);

		var k = new WaypointNode() { position = new Vector2(1.0f, 1.0f), Id = 4 };
		k.Init(_positionProvider);

		b.LinkWith(k, 1.0f);
		k.tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "bbb" };

		var d = new WaypointNode() { position = new Vector2(2.0f, 1.0f), Id = 5 };
		d.Init(_positionProvider);

		k.LinkWith(d, 1.0f);

		var x = new WaypointNode() { position = new Vector2(1.0f, 3.0f), Id = 6 };
		x.Init(_positionProvider);

		k.LinkWith(x, 1.0f);

		var f = new WaypointNode() { position = new Vector2(2.0f, 2.0f), Id = 7 };
		f.tacticalPointEditorContext = new WaypointEditorTacticalPoint() { tacticalPointUri = "bbb" };
		f.Init(_positionProvider);

		d.LinkWith(f, 1.0f);
		x.LinkWith(f, 1.0f);

		var e = new WaypointNode() { position = new Vector2(-1.0f, -1.0f), Id = 8 };
		e.Init(_positionProvider);

		e.LinkWith(c, 1.0f);

		var g = new WaypointNode() { position = new Vector2(-2.0f, 1.0f), Id = 9 };
		g.Init(_positionProvider);

		g.LinkWith(c, 1.0f);

		var pathfinder = new NodesPathfinder();
		// From x at (1, 3) to b at (-1, 0): the route x, k, b measures 2 + 2.24 ≈ 4.24, while x,
		// f, d, k, b measures 1.41 + 1 + 1 + 2.24 ≈ 5.65.
		CheckPathfinding(pathfinder, 0, x, b, new IWalkable[] { x, k, b }, true, true);
	}

	private static void CheckPathfinding(NodesPathfinder pathfinder, int onwerId, WaypointNode startWaypoint, WaypointNode destinationWaypoint, IWalkable[] pathToCheck, bool isPoolRelased = true, bool includeStartNode = false)
	{
		// Free count taken before any retain, so the end of this method can tell whether the
		// search released what it took.
		int freeSlots = WalkableNodesPool.AvailableItemsCount;

		// Destination is retained first so that start can be given it. As its own destination, its
		// expected DestinationMovementCost is 0.
		WalkableNode destination = WalkableNodesPool.Retain(destinationWaypoint, onwerId, null);
		WalkableNodeTest.CheckNodeInited(destination, destination, destinationWaypoint, onwerId, graphKind: EGraphKind.Bidriectional);

		WalkableNode start = WalkableNodesPool.Retain(startWaypoint, onwerId, destination, false);
		WalkableNodeTest.CheckNodeInited(start, destination, startWaypoint, onwerId, graphKind: EGraphKind.Bidriectional);

		IWalkable[] path = pathfinder.EstimatePath(start, destination, onwerId, isPoolRelased, includeStartNode);

		// When either array is null, the else branch requires both to be null, so a missing or
		// unexpected route fails.
		if (pathToCheck != null && path != null)
		{
			Assert.AreEqual(pathToCheck.Length, path.Length);

			for (int i = 0, iMax = path.Length; i < iMax; i++)
			{
				Assert.AreEqual(path[i], pathToCheck[i]);
			}
		}
		else
		{
			Assert.IsTrue(path == pathToCheck);
		}

		if (isPoolRelased)
			Assert.AreEqual(WalkableNodesPool.AvailableItemsCount, freeSlots);
		else
			Assert.IsTrue(WalkableNodesPool.AvailableItemsCount <= freeSlots);
	}
}
