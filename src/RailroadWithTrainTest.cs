/*
 * Tests carriages and trains moving along a railroad. SetUp builds it from a straight segment and
 * an arc joined to it. Single carriages are advanced and compared against a
 * RailroadMovableTestObject of equal length. Offsets are checked against an expected value
 * computed by hand, including clamping at the end of the road. A multi-carriage train is checked
 * for consistent spacing, and a separately loaded railroad is used to check that the train fully
 * brakes after a long simulated run.
 */
using UnityEngine;
using NUnit.Framework;

[TestFixture]
public class RailroadWithTrainTest : BaseTest
{
	private const float FirstSegmentLength = 20.0f;
	private const float SecondSegmentLength = 22.0f;

	private Train _train;
	private Railroad _railroad;
	private float _totalRailroadLength;

	public RailroadWithTrainTest() { }

	[SetUp]
	public override void SetupTest()
	{
		base.SetupTest();

		_train = TestHelper.CreateTrain(100f, 1, 3, 3, 1);
		InitiRailroad(FirstSegmentLength, SecondSegmentLength);
	}

	/// <summary>
	/// Fills _totalRailroadLength as the sum of the two segments' reported lengths, which the
	/// movement tests use as the end of the road.
	/// </summary>
	private void InitiRailroad(float firstSegmentLength, float secondSegmentLength)
	{
		_railroad = TestHelper.CreateEmptyRailroad();

		RailroadSegmentBaseCurve baseCurve0 = new RailroadSegmentLineCurve(firstSegmentLength);
		RailroadSegment segment0 = new RailroadSegment(10.0f, baseCurve0, false, new Color());
		_railroad.AddSegment(segment0, null);
		_totalRailroadLength = segment0.Length;

		const float radius = 5.0f;
		// Converts the wanted arc length into a sector angle in degrees. For 22 and radius 5: 180
		// × 22 / (5π) ≈ 180 × 1.40056 ≈ 252.1°, so the arc adds about 22 and the total is about
		// 42.
		float angle = 180.0f * (secondSegmentLength / (radius * Mathf.PI));
		RailroadSegmentBaseCurve baseCurve1 = new RailroadSegmentArcCurve(radius, angle);
		RailroadSegment segment1 = new RailroadSegment(120.0f, baseCurve1, true, new Color());
		_totalRailroadLength += segment1.Length;
		// Linked after segment0, so the arc follows the straight part.
		_railroad.AddSegment(segment1, segment0);
	}

	[Test]
	public void NoRailroadSegmentTest()
	{
		Carriage carriage = _train.GetCarriage(0);
		IRailroadMovable railroadMovable = carriage;
		RailroadMovementData railroadData = railroadMovable.Data;

		Assert.AreEqual(railroadMovable.Length, carriage.Length);
		Assert.AreEqual(railroadMovable.Direction, DefaultConstants.RailroadDirection);
		// Before any Advance, the carriage has no railroad or segment (-1) and a zero rear
		// position. Position and front are laid out straight along the default direction.
		Assert.AreEqual(railroadData.RailroadId, -1);
		Assert.AreEqual(railroadData.RearSegmentId, -1);
		Assert.AreEqual(railroadData.PassedForCurrentSegment, 0f);
		Assert.AreEqual(railroadData.RailroadRearPosition, Vector3.zero);
		Assert.AreEqual(railroadData.RailroadPosition, railroadData.RailroadRearPosition + railroadMovable.Direction * (railroadMovable.Length * 0.5f));
		Assert.AreEqual(railroadData.RailroadFrontPosition, railroadData.RailroadRearPosition + railroadMovable.Direction * railroadMovable.Length);
	}

	[Test]
	public void CarriageOnRailroad()
	{
		Carriage carriage = _train.GetCarriage(0);
		RailroadMovementData carriageData = carriage.Data;
		RailroadMovableTestObject testMovable = RailroadMovableTestObject.Instantiate(carriage.Length);
		RailroadMovementData testData = testMovable.Data;

		// Advancing by zero places the carriage on the railroad. After that, its front and
		// direction are expected to differ from the straight default layout.
		_railroad.Advance(0.0f, carriage);
		Vector3 testPosition = carriageData.RailroadRearPosition + carriage.Direction * carriage.Length;
		Assert.IsTrue(!Mathf.Approximately((carriageData.RailroadFrontPosition - testPosition).magnitude, 0.0f));

		Assert.IsTrue(!Mathf.Approximately((carriage.Direction - DefaultConstants.RailroadDirection).magnitude, 0.0f));

		_railroad.Advance(0.0f, testMovable);
		// Equal lengths on the same railroad must give identical direction and position.
		Assert.AreEqual(carriage.Direction, testMovable.Direction);
		Assert.AreEqual(testData.RailroadPosition, carriageData.RailroadPosition);
	}

	[Test]
	public void CarriageOnRailroadMovement()
	{
		Carriage carriage = _train.GetCarriage(0);
		RailroadMovementData carriageData = carriage.Data;
		RailroadMovableTestObject testMovable = RailroadMovableTestObject.Instantiate(carriage.Length);
		RailroadMovementData testData = testMovable.Data;

		// The first pass advances by 0 to place both objects. Each later pass moves 1 unit, until
		// Advance returns a positive leftover, meaning the carriage could not move the full step.
		float offsetMovement = 0.0f;
		while (true)
		{
			float carriageOffsetResult = _railroad.Advance(offsetMovement <= 0.0f ? 0.0f : 1.0f, carriage);
			if (carriageOffsetResult > 0.0f)
				break;
			_railroad.Advance(offsetMovement <= 0.0f ? 0.0f : 1.0f, testMovable);
			Assert.AreEqual(carriage.Direction, testMovable.Direction);
			Assert.AreEqual(testData.RailroadPosition, carriageData.RailroadPosition);
			++offsetMovement;
		}
		// The count also includes the initial zero-length pass, so subtracting one leaves the
		// whole units actually moved: the distance from the start to where the front reaches the
		// end.
		--offsetMovement;
		Assert.IsTrue(Mathf.Approximately(offsetMovement, _totalRailroadLength - carriage.Length));
	}

	[Test]
	public void RailroadMovementOffset()
	{
		Carriage carriage = _train.GetCarriage(0);
		RailroadMovementData carriageData = carriage.Data;
		// RailroadOffset is measured to the carriage centre, so it starts at half the carriage
		// length.
		Assert.IsTrue(Mathf.Approximately(carriageData.RailroadOffset, carriage.Length * 0.5f));

		float lastTotalOffset = carriage.Length * 0.5f;
		float firstOffset = 10.0f;
		CheckRailroadOffset(_railroad, carriage, firstOffset, ref lastTotalOffset, _totalRailroadLength);

		firstOffset = _totalRailroadLength - firstOffset;
		CheckRailroadOffset(_railroad, carriage, firstOffset, ref lastTotalOffset, _totalRailroadLength);

		firstOffset = 1.0f;
		CheckRailroadOffset(_railroad, carriage, firstOffset, ref lastTotalOffset, _totalRailroadLength); // the end of railroad 
	}

	/// <summary>
	/// Predicts how much of offset the carriage can use before its front passes the end, then
	/// checks that Advance returns the rest. For carriage length L and total ≈ 42: moving 10 from
	/// L/2 uses all 10. Moving 32 next uses 32 − L and returns L. A final move of 1 uses 0 and
	/// returns 1.
	/// </summary>
	static private void CheckRailroadOffset(Railroad railroad, Carriage carriage, float offset, ref float lastTotalOffset, float totalRailroadLength)
	{
		float lastRemainingValue = 0.0f;
		float carriageHalfLength = carriage.Length * 0.5f;
		float newRemainingvalue = totalRailroadLength - (lastTotalOffset + offset + carriageHalfLength);
		lastRemainingValue = newRemainingvalue;
		// A negative remaining value is the overshoot past the end, and it is cut from the step.
		float railroadPartOffset = newRemainingvalue < 0.0f ? offset + lastRemainingValue : offset;
		lastTotalOffset += railroadPartOffset;

		float newOffset = railroad.Advance(offset, carriage);
		Assert.AreEqual(newOffset, offset - railroadPartOffset);

		RailroadMovementData carriageData = carriage.Data;
		Assert.IsTrue(Mathf.Approximately(carriageData.RailroadOffset, lastTotalOffset));
	}

	[Test]
	public void CarriagesChainOnRailroadMovement()
	{
		Train train = TestHelper.CreateTrain(100f, 3, 3, 3, 1);
		// Places every carriage of the new train on the railroad before the movement checks.
		_railroad.InitMovableObjects(train, true);
		IRailroadMovableObjectsContainable containable = train;
		int carriagesCount = containable.Count;

		IRailroadMovable si = containable[0];
		Vector3[] initialPoistions = new Vector3[carriagesCount];
		Vector3[] initialOffset = new Vector3[carriagesCount];
		for (int i = 0; i < carriagesCount; ++i)
		{
			IRailroadMovable ci = containable[i];
			initialPoistions[i] = (ci as Carriage).Position;
			// Each carriage's railroad-position offset from the first carriage, used as the
			// reference spacing.
			initialOffset[i] = si.Data.RailroadPosition - ci.Data.RailroadPosition;
		}
		// Two successive moves, each checked against the positions captured before the first move.
		MoveTrainAlongRailroad(5.0f, train, _railroad, Landscape.instance.RelativeMovement, initialPoistions, initialOffset);
		MoveTrainAlongRailroad(12.0f, train, _railroad, Landscape.instance.RelativeMovement, initialPoistions, initialOffset);
	}

	[Test]
	public void FullTrainStopAtTheEndOfTheRoad()
	{
		// we need special landscape here
		Railroad railroad = Railroad.Factory.Instance.CreateModelFromUri("Database/System/RailroadCurves/MainRailroadGraph_use");
		// The railroad is assigned to the landscape so that Landscape.instance.Update in the
		// simulation loop acts on it.
		Landscape.instance.Railroad = railroad;

		_railroad = railroad;
		RailroadSegmentBaseCurve baseCurve0 = new RailroadSegmentLineCurve(FirstSegmentLength);
		RailroadSegment segment0 = new RailroadSegment(10.0f, baseCurve0, false, new Color());
		_railroad.AddSegment(segment0, null);
		_totalRailroadLength = segment0.Length;

		_railroad.InitMovableObjects(_train, true);
		// With power set and only a 20-unit segment, the run is expected to end with the train in
		// full brake.
		_train.Locomotive.Engine.SetInstantaneousPower(0.6f);
		Assert.IsNotTrue(_train.IsFullBrake);
		UpdateTrainWithCoal(80f);
		Assert.IsTrue(_train.IsFullBrake);
	}

	#region Helpers
	/// <summary>
	/// Advances the whole train at once. With relative movement, the first carriage's world
	/// position must not change. Every other carriage must shift by exactly how much its railroad
	/// offset from the first carriage changed.
	/// </summary>
	static private void MoveTrainAlongRailroad(float offset, IRailroadMovableObjectsContainable containable, Railroad railroad, bool realtiveMovement, Vector3[] initialPoistions, Vector3[] initialOffset)
	{
		railroad.Advance(offset, containable, realtiveMovement);
		int carriagesCount = containable.Count;
		if (realtiveMovement && carriagesCount > 0)
		{
			IRailroadMovable si = containable[0];
			for (int i = 0; i < carriagesCount; ++i)
			{
				IRailroadMovable ci = containable[i];
				if (realtiveMovement)
				{
					if (i == 0)
					{
						Assert.IsTrue(MathHelper.IsFloatNull((initialPoistions[i] - (ci as Carriage).Position).magnitude));
					}
					else
					{
						Vector3 positionOffset = si.Data.RailroadPosition - ci.Data.RailroadPosition;
						Vector3 calculatedPoisition = initialPoistions[i] + (initialOffset[i] - positionOffset);
						Assert.IsTrue(MathHelper.IsFloatNull((calculatedPoisition - (ci as Carriage).Position).magnitude));
					}
				}
				else
				{
					Assert.IsTrue(Mathf.Approximately((initialPoistions[i] - (ci as Carriage).Position).magnitude, offset));
					Assert.IsTrue(MathHelper.IsFloatNull((ci.Data.RailroadPosition - (ci as Carriage).Position).magnitude));
				}
			}
		}
	}

	private void UpdateTrainWithCoal(float dt)
	{
		// Splits dt into fixed 0.02 s steps, about 4000 for 80. Each step adds coal and updates
		// the engine, then the train, then the landscape.
		float stepsCount = dt / 0.02f;
		for (int i = 0; i < stepsCount; ++i)
		{
			_train.Locomotive.Engine.AddCoal(5f);
			_train.Locomotive.Engine.Update(0.02f);
			_train.Update(0.02f);
			Landscape.instance.Update(0.02f);
		}
	}
	#endregion Helpers
}
