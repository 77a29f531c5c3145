/*
 * Tests for the railroad curve factory and for a reserving pool keyed by curves. The factory tests
 * build a RailroadCurveContext, call RailroadSegmentCurveFactory.Create and check the curve's
 * type, length, key and sub-curves. The pool tests run the nested TestReservingPool through
 * register, retain, free and destroy, and read back what its hooks recorded. CheckRetain holds the
 * assertions that every retain must satisfy. SetUp resets the factory and TearDown discards the
 * pool singleton, so each test expects keys from 0 and a pool with no registrations.
 */
using UnityEngine;
using NUnit.Framework;

[TestFixture]
public class RailroadFactoryAndPoolTest : BaseTest
{
	public RailroadFactoryAndPoolTest() { }

	[SetUp]
	public override void SetupTest()
	{
		base.SetupTest();

		// Runs before every test; each test expects its first created curve to get key 0.
		RailroadSegmentCurveFactory.Init();
	}

	[TearDown]
	public override void FinalizeTest()
	{
		base.FinalizeTest();
		
		// Dropping the singleton means the next test's first use of instance builds an empty pool.
		TestReservingPool.Fini();
	}

	[Test]
	public void RailroadSegmentPointCurveFactoryTest()
	{
		RailroadCurveContext curveContext = new RailroadCurveContext()
		{
			CurveType = ERailroadSegmentCurveType.Point, 
			CurvesData = new RailroadCurveData[1] { new RailroadCurveData() { CurveType = ERailroadSegmentCurveType.Point, Length = 10.0f } }
		};

		// A parent id of -1 asks for a fresh key. The point curve's expected length is 0 even
		// though its data gives 10.
		RailroadSegmentBaseCurve baseCurve = RailroadSegmentCurveFactory.Create(curveContext, -1);
		Assert.AreEqual(baseCurve.Type, ERailroadSegmentCurveType.Point);
		Assert.AreEqual(baseCurve.Length, 0.0f);
		Assert.AreEqual(baseCurve.Key, 0);
	}

	[Test]
	public void RailroadSegmentLineCurveFactoryTest()
	{
		RailroadCurveContext curveContext = new RailroadCurveContext()
		{
			CurveType = ERailroadSegmentCurveType.Line,
			CurvesData = new RailroadCurveData[1] { new RailroadCurveData() { CurveType = ERailroadSegmentCurveType.Line, Length = 7.0f } }
		};

		RailroadSegmentBaseCurve baseCurve = RailroadSegmentCurveFactory.Create(curveContext, -1);
		Assert.AreEqual(baseCurve.Type, ERailroadSegmentCurveType.Line);
		Assert.AreEqual(baseCurve.Length, 7.0f);
		Assert.AreEqual(baseCurve.Key, 0);
	}

	[Test]
	public void RailroadSegmentArcCurveFactoryTest()
	{
		RailroadCurveContext curveContext = new RailroadCurveContext()
		{
			CurveType = ERailroadSegmentCurveType.Arc,
			CurvesData = new RailroadCurveData[1] { new RailroadCurveData() { CurveType = ERailroadSegmentCurveType.Arc, Length = 7.0f, Radius = 3.0f, SectorAngle = 102.0f } }
		};

		RailroadSegmentBaseCurve baseCurve = RailroadSegmentCurveFactory.Create(curveContext, -1);
		Assert.AreEqual(baseCurve.Type, ERailroadSegmentCurveType.Arc);
		Assert.AreEqual(baseCurve.Key, 0);
		// The expected value is the arc length radius × angle in radians: 3 × 102 × π / 180 ≈ 3 ×
		// 1.78024 ≈ 5.340708. The data's Length of 7 does not enter it.
		Assert.AreEqual(baseCurve.Length, 5.340708f);
		RailroadSegmentArcCurve arc = baseCurve as RailroadSegmentArcCurve;
		Assert.AreEqual(arc.Radius, 3.0f);
		Assert.AreEqual(arc.Angle, 102.0f);
	}

	[Test]
	public void RailroadSegmentCompositeFactoryTest()
	{
		float[] angles = { 7.0f, 13.0f };
		bool[] flipped = { false, true };

		RailroadCurveContext curveContext0 = new RailroadCurveContext()
		{
			CurveType = ERailroadSegmentCurveType.Line,
			CurvesData = new RailroadCurveData[1] { new RailroadCurveData() { CurveType = ERailroadSegmentCurveType.Line, Length = 10f, ConnectionAngle = angles[0], Flipped = flipped[0] } }
		};
		RailroadCurveContext curveContext1 = new RailroadCurveContext()
		{
			CurveType = ERailroadSegmentCurveType.Arc,
			CurvesData = new RailroadCurveData[1] { new RailroadCurveData() { CurveType = ERailroadSegmentCurveType.Arc, Radius = 5f, SectorAngle = 45f, ConnectionAngle = angles[1], Flipped = flipped[1] } }
		};

		// The composite takes the line's data and the arc's data, in that order, as its two
		// sub-curves.
		RailroadCurveContext curveContext = new RailroadCurveContext()
		{
			CurveType = ERailroadSegmentCurveType.Composite,
            CurvesData = new[] { curveContext0.CurvesData[0], curveContext1.CurvesData[0] }
		};

		RailroadSegmentBaseCurve baseCurve = RailroadSegmentCurveFactory.Create(curveContext, -1);
		Assert.AreEqual(baseCurve.Type, ERailroadSegmentCurveType.Composite);
		Assert.AreEqual(baseCurve.Key, 0);
		Assert.AreEqual(baseCurve.CurvesCount, angles.Length);

		// The expected composite length is 10, the same as the line piece on its own.
		Assert.AreEqual(baseCurve.Length, 10.0f);

		RailroadSegment segment = new RailroadSegment(0.0f, baseCurve, false, new Color());
		RailroadSegmentLineCurve line = baseCurve[0] as RailroadSegmentLineCurve;
		// Reference segment built from the line's own connection angle and flip, to compare
		// directions against the factory's sub-curve.
		RailroadSegment cmpSegment = new RailroadSegment(angles[0], new RailroadSegmentLineCurve(10.0f), flipped[0], new Color());
		Assert.AreEqual(line.Type, ERailroadSegmentCurveType.Line);
		Assert.AreEqual(line.Length, 10.0f);
		Assert.AreEqual(line.Length, segment.Length);
		Assert.IsTrue(Mathf.Approximately((line.BaseLineDirection - cmpSegment.Direction).magnitude, 0.0f));

		RailroadSegmentArcCurve arc = baseCurve[1] as RailroadSegmentArcCurve;
		// The arc's reference angle is 7 + 13 = 20, so the test expects connection angles to add
		// up along the composite. The arc's own flip (true) is used.
		cmpSegment = new RailroadSegment(angles[0] + angles[1], new RailroadSegmentArcCurve(5f, 45f), flipped[1], new Color());
		Assert.AreEqual(line.Type, ERailroadSegmentCurveType.Line);
		Assert.AreEqual(arc.Angle, 45.0f);
		Assert.AreEqual(arc.Radius, 5f);
		Assert.IsTrue(Mathf.Approximately((arc.BaseLineDirection - cmpSegment.Direction).magnitude, 0.0f));
	}

	[Test]
	public void RailroadSegmentCreationWithParentId()
	{
		RailroadCurveContext curveContext = new RailroadCurveContext()
		{
			CurveType = ERailroadSegmentCurveType.Line,
			CurvesData = new RailroadCurveData[1] { new RailroadCurveData() { CurveType = ERailroadSegmentCurveType.Line, Length = 7.0f } }
		};

		// Each Create with parent id -1 gets the next key: 0, then 1.
		RailroadSegmentBaseCurve baseCurve = RailroadSegmentCurveFactory.Create(curveContext, -1);
		Assert.AreEqual(baseCurve.Key, 0);
		baseCurve = RailroadSegmentCurveFactory.Create(curveContext, -1);
		Assert.AreEqual(baseCurve.Key, 1);

		int parentId = 0;
		// Parent id 0 is first seen here, so it gets the next key, 2. The repeated call with the
		// same parent returns key 2 again.
		baseCurve = RailroadSegmentCurveFactory.Create(curveContext, parentId);
		Assert.AreEqual(baseCurve.Key, 2);
		baseCurve = RailroadSegmentCurveFactory.Create(curveContext, parentId);
		Assert.AreEqual(baseCurve.Key, 2);

		parentId = 1;
		// A new parent id gets the next unused key, 3.
		baseCurve = RailroadSegmentCurveFactory.Create(curveContext, parentId);
		Assert.AreEqual(baseCurve.Key, 3);
	}

	[Test]
	public void RailroadSegmentSimplePoolTest()
	{
		RailroadCurveContext curveContext = new RailroadCurveContext()
		{
			CurveType = ERailroadSegmentCurveType.Line,
			CurvesData = new RailroadCurveData[1] { new RailroadCurveData() { CurveType = ERailroadSegmentCurveType.Line, Length = 7.0f } }
		};

		RailroadSegmentBaseCurve baseCurve = RailroadSegmentCurveFactory.Create(curveContext, -1);
		// RetainedId stays -1 while the curve holds no retained item.
		Assert.AreEqual(baseCurve.RetainedId, -1);
		TestObjectForReserving control = new TestObjectForReserving("one");
		Assert.IsTrue(!TestReservingPool.instance.IsRetaining(baseCurve));

		// Registering a key with a template reserves MaxItemsToReserve items for it, and all of
		// them start as available.
		TestReservingPool.instance.RegisterAndReserve(baseCurve, control);
		Assert.AreEqual(TestReservingPool.instance.Available(baseCurve), TestReservingPool.instance.MaxItemsToReserve);
		// First retain takes one item. The second call on the same curve must return that same
		// object and must not lower the count.
		TestObjectForReserving cachedObject1 = CheckRetain(baseCurve, control);
		TestObjectForReserving cachedObject2 = CheckRetain(baseCurve, control, true);
		Assert.AreEqual(cachedObject1, cachedObject2);
		// Free passes the held item to OnFree, returns it to the available count and resets
		// RetainedId to -1.
		TestReservingPool.instance.Free(baseCurve);
		Assert.IsTrue(!TestReservingPool.instance.IsRetaining(baseCurve));
		Assert.AreEqual(TestReservingPool.instance.freedItem, cachedObject2);
		Assert.AreEqual(TestReservingPool.instance.Available(baseCurve), TestReservingPool.instance.MaxItemsToReserve);
		Assert.AreEqual(baseCurve.RetainedId, -1);

		// Parent id -1 gives a new key that was never registered, so its pool reports 0 available.
		baseCurve = RailroadSegmentCurveFactory.Create(curveContext, -1);
		Assert.AreEqual(TestReservingPool.instance.Available(baseCurve), 0);
		// we've already called reserve for unregistered item - it will not be stored
		Assert.IsTrue(TestReservingPool.instance.Retain(baseCurve, default(Vector3)) == null);
		Assert.IsTrue(!TestReservingPool.instance.IsRetaining(baseCurve));
		Assert.AreEqual(baseCurve.RetainedId, -1);
	}

	/// <summary>
	/// Payload held by the pool. The copy constructor is what OnClone uses, so every pooled item is
	/// a distinct object with the same text as its template.
	/// </summary>
	private class TestObjectForReserving
	{
		public string text;

		public TestObjectForReserving(string text)
		{
			this.text = text;
		}

		public TestObjectForReserving(TestObjectForReserving toClone)
		{
			this.text = toClone.text;
		}
	}

	/// <summary>
	/// Retains one item for keyable and asserts the pool's rules. With testPassed false, it first
	/// checks that nothing is retained and then passes a zero vector. With testPassed true, it
	/// passes a fixed vector and checks that OnRetain received it. The curve may already be
	/// retaining in that case.
	/// </summary>
	private static TestObjectForReserving CheckRetain(IKeyable keyable, TestObjectForReserving initialObject, bool testPassed = false)
	{
		int retainedId = keyable.RetainedId;
		// Captured before the call, so the later checks can tell a first retain from a repeated
		// one.
		bool retaining = keyable.RetainedId >= 0;
		int available = TestReservingPool.instance.Available(keyable);

		if (!testPassed)
			Assert.IsNull(TestReservingPool.instance.GetRetainedItem(keyable));

		TestObjectForReserving cachedObject;
		if (!testPassed)
		{
			cachedObject = TestReservingPool.instance.Retain(keyable, default(Vector3));
			Assert.AreEqual(cachedObject, TestReservingPool.instance.GetRetainedItem(keyable));
			Assert.AreEqual(TestReservingPool.instance.passedVector, Vector3.zero);
		}
		else
		{
			Vector3 vector = new Vector3(11f, -7f, 1.5f);
			cachedObject = TestReservingPool.instance.Retain(keyable, vector);
			Assert.AreEqual(TestReservingPool.instance.passedVector, vector);
		}

		Assert.IsTrue(TestReservingPool.instance.IsRetaining(keyable));
		Assert.AreEqual(TestReservingPool.instance.retainedItem, cachedObject);
		// The retained id must be non-negative and must not drop below its earlier value.
		Assert.IsTrue((keyable.RetainedId >= retainedId) && !(keyable.RetainedId < 0));
		// The item must be a clone: a different object that carries the template's text.
		Assert.AreNotEqual(cachedObject, initialObject);
		Assert.AreEqual(cachedObject.text, initialObject.text);
		// The count drops by one only on a first retain. Retaining again on a curve that already
		// holds an item takes nothing new.
		Assert.AreEqual(TestReservingPool.instance.Available(keyable), retaining ? available : (available - 1));

		return cachedObject;
	}

	[Test]
	public void RailroadSegmentAdvancedPoolTest()
	{
		RailroadCurveContext curveContext = new RailroadCurveContext()
		{
			CurveType = ERailroadSegmentCurveType.Line,
			CurvesData = new RailroadCurveData[1] { new RailroadCurveData() { CurveType = ERailroadSegmentCurveType.Line, Length = 11.0f } }
		};

		int parentId = 0;

		RailroadSegmentBaseCurve baseCurve = RailroadSegmentCurveFactory.Create(curveContext, parentId);
		Assert.AreEqual(baseCurve.RetainedId, -1);
		Assert.IsTrue(!TestReservingPool.instance.IsRetaining(baseCurve));
		TestObjectForReserving control2 = new TestObjectForReserving("two");

		// Both curves use parent id 0, so they share one key. Registering through baseCurve1
		// therefore also sets up the pool that baseCurve reads from.
		RailroadSegmentBaseCurve baseCurve1 = RailroadSegmentCurveFactory.Create(curveContext, parentId);
		Assert.IsTrue(!TestReservingPool.instance.IsRetaining(baseCurve1));
		Assert.AreEqual(baseCurve1.RetainedId, -1);
		TestReservingPool.instance.RegisterAndReserve(baseCurve1, control2);
		Assert.AreEqual(TestReservingPool.instance.Available(baseCurve1), TestReservingPool.instance.MaxItemsToReserve);
		TestObjectForReserving cachedObject1 = CheckRetain(baseCurve1, control2, true);
		// Availability is counted per key, so baseCurve sees the item that baseCurve1 took: Max −
		// 1.
		Assert.AreEqual(TestReservingPool.instance.Available(baseCurve), TestReservingPool.instance.MaxItemsToReserve - 1);

		Assert.IsTrue(TestReservingPool.instance.IsRetaining(baseCurve1));
		Assert.IsTrue(!TestReservingPool.instance.IsRetaining(baseCurve));
		TestObjectForReserving cachedObject2 = CheckRetain(baseCurve, control2);
		// A second curve on the same key takes a second clone, leaving Max − 2.
		Assert.AreEqual(TestReservingPool.instance.Available(baseCurve1), TestReservingPool.instance.MaxItemsToReserve - 2);

		// Retained ids grow with each retain, including across curves that share a key.
		Assert.IsTrue(baseCurve.RetainedId > baseCurve1.RetainedId);
		Assert.AreNotEqual(cachedObject2, cachedObject1);
		Assert.AreEqual(cachedObject2.text, cachedObject1.text);

		parentId = 1;
		TestObjectForReserving control1 = new TestObjectForReserving("one");
		// Parent id 1 gives a separate key with its own reserve of MaxItemsToReserve.
		RailroadSegmentBaseCurve baseCurve2 = RailroadSegmentCurveFactory.Create(curveContext, parentId);
		Assert.AreEqual(baseCurve2.RetainedId, -1);
		TestReservingPool.instance.RegisterAndReserve(baseCurve2, control1);
		Assert.IsTrue(!TestReservingPool.instance.IsRetaining(baseCurve2));
		Assert.AreEqual(TestReservingPool.instance.Available(baseCurve2), TestReservingPool.instance.MaxItemsToReserve);
		CheckRetain(baseCurve2, control1);
		// Retained ids keep growing across keys, not only within one key.
		Assert.IsTrue(baseCurve2.RetainedId > baseCurve.RetainedId);

		// Freeing one of the two holders on key 0 returns one item, so both curves report Max − 1.
		TestReservingPool.instance.Free(baseCurve);
		Assert.IsTrue(!TestReservingPool.instance.IsRetaining(baseCurve));
		Assert.AreEqual(TestReservingPool.instance.Available(baseCurve1), TestReservingPool.instance.MaxItemsToReserve - 1);
		Assert.AreEqual(TestReservingPool.instance.Available(baseCurve), TestReservingPool.instance.MaxItemsToReserve - 1);
		Assert.AreEqual(baseCurve.RetainedId, -1);

		TestReservingPool.instance.Free(baseCurve1);
		Assert.IsTrue(!TestReservingPool.instance.IsRetaining(baseCurve1));
		Assert.AreEqual(TestReservingPool.instance.Available(baseCurve1), TestReservingPool.instance.MaxItemsToReserve);
		Assert.AreEqual(TestReservingPool.instance.Available(baseCurve), TestReservingPool.instance.MaxItemsToReserve);
		Assert.AreEqual(baseCurve1.RetainedId, -1);
		// Frees on key 0 leave the key for parent 1 unchanged, with its one retained item still
		// out.
		Assert.AreEqual(TestReservingPool.instance.Available(baseCurve2), TestReservingPool.instance.MaxItemsToReserve - 1);
	}

	[Test]
	public void RailroadSegmentRetainAllAndDestroyPoolTest()
	{
		RailroadCurveContext curveContext = new RailroadCurveContext()
		{
			CurveType = ERailroadSegmentCurveType.Line,
			CurvesData = new RailroadCurveData[1] { new RailroadCurveData() { CurveType = ERailroadSegmentCurveType.Line, Length = 11.0f } }
		};

		int parentId = 11;
		TestObjectForReserving control = new TestObjectForReserving("one11");
		RailroadSegmentBaseCurve baseCurve0 = RailroadSegmentCurveFactory.Create(curveContext, parentId);
		TestReservingPool.instance.RegisterAndReserve(baseCurve0, control);
		// Should equal MaxItemsToReserve, since nothing has been retained yet. The final destroy
		// count is compared against it.
		int availableBeforeRetain = TestReservingPool.instance.Available(baseCurve0);
		TestObjectForReserving last = null;
        for (int i = 0, imax = TestReservingPool.instance.MaxItemsToReserve; i < imax; ++i)
        {
			RailroadSegmentBaseCurve baseCurve = RailroadSegmentCurveFactory.Create(curveContext, parentId);
			// Every loop curve shares parent 11's key. Before the i-th retain, i items are already
			// taken, so Max − i remain.
			Assert.AreEqual(TestReservingPool.instance.Available(baseCurve), TestReservingPool.instance.MaxItemsToReserve - i);
			last = CheckRetain(baseCurve, control);
		}
		Assert.AreEqual(TestReservingPool.instance.Available(baseCurve0), 0);
		// Once every reserved item is out, Retain returns null for any further curve on that key.
		Assert.IsNull(TestReservingPool.instance.Retain(baseCurve0, default(Vector3)));

		// Destroy hands each of the Max items to OnDestroyItem. The last one reported is the last
		// item retained.
		TestReservingPool.instance.Destroy();
		Assert.AreEqual(TestReservingPool.instance.destroyedItem, last);
		Assert.AreEqual(TestReservingPool.instance.itemsDestroyed, availableBeforeRetain);
	}

    /// <summary>
    /// Minimal pool subclass. Each hook only records its argument, or counts calls, so the tests
    /// can see what the base pool passed in.
    /// </summary>
    class TestReservingPool : BaseReservingPool<TestObjectForReserving, Vector3>
    {
		private static TestReservingPool _instance;

		public TestObjectForReserving retainedItem;
		public TestObjectForReserving freedItem;
		public TestObjectForReserving destroyedItem;
		public int itemsDestroyed;
		public Vector3 passedVector;

		private TestReservingPool() : base() { }

		/// <summary>
		/// Lazily created singleton. Fini clears it between tests.
		/// </summary>
		public static TestReservingPool instance
		{
			get
			{
				if (_instance == null)
					_instance = new TestReservingPool();
				return _instance;
			}
		}

		public static void Fini()
		{
			_instance = null;
		}

		override protected TestObjectForReserving OnClone(TestObjectForReserving item, int index)
		{
			return new TestObjectForReserving(item);
		}

		/// <summary>
		/// Records the item and the vector handed to Retain, which CheckRetain then compares.
		/// </summary>
		override protected void OnRetain(TestObjectForReserving item, Vector3 vector)
		{
			retainedItem = item;
			passedVector = vector;
		}

		override protected void OnFree(TestObjectForReserving item, int index)
		{
			freedItem = item;
		}

		override protected void OnDestroyItem(TestObjectForReserving item)
		{
			destroyedItem = item;
			++itemsDestroyed;
		}
	}

}
