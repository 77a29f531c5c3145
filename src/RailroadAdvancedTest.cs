/*
 * Unit tests build a Railroad from line, arc and point segments, move RailroadMovableTestObject
 * instances and containers along it, and check each object's rear, centre and front positions,
 * segment ids, per-segment progress and the unspent distance that is returned. Each test gets a
 * fresh empty railroad from SetupTest and links every added segment to the one before it. It then
 * calls Advance, InitMovableObjects or InitMovableObjectRelativeTo. The helpers work out expected
 * values independently, either by calling RailroadSegment.Advance directly or by advancing a new
 * test object of the same length from the start and comparing the two. Each helper check starts
 * from the state the previous call left behind, so the order of calls within a test matters.
 */
using UnityEngine;
using NUnit.Framework;

/// <summary>
/// Этот класс содержит более сложные сценарии юнит-тестов.
/// </summary>
[TestFixture]
public class RailroadAdvancedTest : BaseTest
{
    /// <summary>
    /// Погрешность смещений точек.
    /// </summary>
    private const float Delta = 0.0001f;

    /// <summary>
    /// Railroad under test; it is replaced before every test, so segments added in one test never
    /// carry over into another.
    /// </summary>
    private Railroad _railroad;

    [SetUp]
    public override void SetupTest()
    {
        base.SetupTest();
        // Each test starts from an empty railroad. The cycled test relies on the first segment
        // added without a predecessor becoming RootSegment.
        _railroad = TestHelper.CreateEmptyRailroad();
    }

    [Test]
    public void TestMovableObjectTest()
    {
        #region Тестовый обьект движется вдоль направления

        // Проверяем инстанцирование
        IRailroadMovable testObject = RailroadMovableTestObject.Instantiate(0);
        // A newly created zero-length object is expected to be off any railroad: every id is -1,
        // all three positions are at the origin, it has no head, and its direction is the segment
        // default.
        var railroadMovementData = testObject.Data;

        Assert.AreEqual(testObject.Length, 0);
        Assert.IsTrue(testObject.MovableHead == null);
        Assert.AreEqual(railroadMovementData.RailroadFrontPosition, Vector3.zero);
        Assert.AreEqual(railroadMovementData.RailroadRearPosition, Vector3.zero);
        Assert.AreEqual(railroadMovementData.RailroadPosition, Vector3.zero);
        Assert.AreEqual(railroadMovementData.RailroadId, -1);
        Assert.AreEqual(railroadMovementData.RearSegmentId, -1);
        Assert.AreEqual(railroadMovementData.SegmentId, -1);
        Assert.AreEqual(railroadMovementData.FrontSegmentId, -1);
        Assert.AreEqual(railroadMovementData.PassedForCurrentSegment, 0);
        Assert.AreEqual(testObject.Direction, RailroadSegment.DefaultBaseLineDirection);

        Vector3 direction = new Vector3(0, 1, 0);
        Vector3 railroadPosition = new Vector3(-1, 12, 10);
        // Both arguments are passed by ref. The test object must adopt the given direction and
        // record the given position as its LastRailroadOffset, which CheckRailroadOffset later
        // compares with the railroad's own offset.
        testObject.ApplyMovement(ref direction, ref railroadPosition);

        Assert.AreEqual(testObject.Direction, direction);
        Assert.AreEqual(((RailroadMovableTestObject) testObject).LastRailroadOffset, railroadPosition);

        // Проверяем движение
        testObject = RailroadMovableTestObject.Instantiate(10);
        railroadMovementData = testObject.Data;

        Assert.AreEqual(testObject.Length, 10);

        // Проверяем начальные позиции ( RearPosition = (0, 0, 0), [1, 0, 0] -> FrontPosition = [10, 0, 0])
        Assert.AreEqual(railroadMovementData.RailroadRearPosition, Vector3.zero);
        Vector3 direction1 = testObject.Direction;
        // Worked example for length 10 and the default direction (1, 0, 0): with the rear at the
        // origin, the front is at (10, 0, 0) and the centre at (5, 0, 0), half the length along
        // the direction.
        Vector3 shouldBePosition = railroadMovementData.RailroadRearPosition + (direction1 * 10);
        Assert.AreEqual(railroadMovementData.RailroadFrontPosition, shouldBePosition);
        Assert.AreEqual(railroadMovementData.RailroadPosition, railroadMovementData.RailroadRearPosition + (direction1 * 5));

        #endregion
    }

    /// <summary>
    /// Проверяем, как обьект движется, когда у него идет поинтер.
    /// </summary>
    [Test]
    public void RailroadSimpleAdvanceWithPointCurveTest()
    {   
        // A line, a point and a line, each with nominal length 10, are chained together; the
        // assertions below expect the point segment to add no travel distance.
        RailroadSegmentBaseCurve curve = new RailroadSegmentLineCurve(10);
        RailroadSegment firstSegment = new RailroadSegment(0, curve); // default direction is [1, 0, 0] 
        _railroad.AddSegment(firstSegment);

        curve = new RailroadSegmentPointCurve(10);
        RailroadSegment pointSegment = new RailroadSegment(0, curve); // default direction is [1, 0, 0] 
        _railroad.AddSegment(pointSegment, firstSegment);

        curve = new RailroadSegmentLineCurve(10);
        RailroadSegment secondSegment = new RailroadSegment(0, curve); // default direction is [1, 0, 0] 
        _railroad.AddSegment(secondSegment, pointSegment);

        IRailroadMovable testObject = RailroadMovableTestObject.Instantiate(0);
        // Advancing 10.01 from the start: 10 uses up the first line, the point segment adds
        // nothing, and 0.01 carries onto the second line.
        _railroad.Advance(10.01f, testObject);

        Assert.AreEqual(testObject.Data.RearSegmentId, secondSegment.Id);
        // A position magnitude of 10.01 shows the track continues straight along the default
        // direction through the point segment.
        Assert.IsTrue(Mathf.Approximately(testObject.Data.RailroadPosition.magnitude, 10.01f));
        // The expected progress is 10.01 minus 10 computed in single precision, which is why it is
        // not exactly 0.01.
        Assert.IsTrue(Mathf.Approximately(testObject.Data.PassedForCurrentSegment, 0.010000229f));
    }

    [Test]
    public void RailroadSimpleAdvanceTest()
    {
        // One straight segment of length 10; the object has length 0, so rear, centre and front
        // stay on this segment throughout.
        RailroadSegmentBaseCurve curve = new RailroadSegmentLineCurve(10);
        RailroadSegment firstSegment = new RailroadSegment(10, curve); // default direction is [1, 0, 0] 
        _railroad.AddSegment(firstSegment);

        IRailroadMovable testObject = RailroadMovableTestObject.Instantiate(0);
        // A zero advance first places the object on the segment before any real movement is
        // measured.
        CheckSegmentMovement(0, testObject, _railroad, firstSegment);
        CheckSegmentMovement(1, testObject, _railroad, firstSegment);

        // Snapshot taken after moving 1. It proves that moving +2 and then -2 returns exactly here
        // with identical progress.
        Vector3 lastCenter = testObject.Data.RailroadPosition;
        float passedForthCurrentSegment = testObject.Data.PassedForCurrentSegment;

        CheckSegmentMovement(2, testObject, _railroad, firstSegment);
        CheckSegmentMovement(-2, testObject, _railroad, firstSegment);

        Assert.IsTrue((lastCenter - testObject.Data.RailroadPosition).magnitude < Delta);
        Assert.AreEqual(passedForthCurrentSegment, testObject.Data.PassedForCurrentSegment);

        // Moving 11 from position 1 overruns the 10-long segment. The helper accepts this as long
        // as the object stays on firstSegment and the returned rest equals the part of 11 that was
        // not added to PassedForCurrentSegment.
        CheckSegmentMovement(11, testObject, _railroad, firstSegment);
    }

    /// <summary>
    /// Проверяет верненый сегмент пртинимается.
    /// </summary>
    [Test]
    public void RailroadSegmentIdsAdvanceTest()
    {
        // Worked example: the 8-long object moves 3. Its rear is 3 into the 5-long line. Its
        // centre at 7 falls inside the arc of radius 2 over 90 degrees, which spans about 5 to
        // 8.14. Its front at 11 reaches the third segment.
        RailroadSegmentBaseCurve curve = new RailroadSegmentLineCurve(5);
        RailroadSegment firstSegment = new RailroadSegment(0, curve);
        _railroad.AddSegment(firstSegment);

        curve = new RailroadSegmentArcCurve(2, 90);
        RailroadSegment secondSegment = new RailroadSegment(0, curve);
        _railroad.AddSegment(secondSegment, firstSegment);

        curve = new RailroadSegmentLineCurve(5);
        RailroadSegment thirdSegment = new RailroadSegment(120, curve);
        _railroad.AddSegment(thirdSegment, secondSegment);

        IRailroadMovable movable = RailroadMovableTestObject.Instantiate(8);
        // The whole distance of 3 fits on the track, so nothing is returned.
        float notPassed = _railroad.Advance(3, movable);

        // Проверяем, что метод прогресса отработал корректно
        Assert.AreEqual(notPassed, 0);
        // Проверяем, что обьект в какой сегмент попал: начало - первый, центр - второй,  конец - третий
        Assert.AreEqual(movable.Data.RearSegmentId, firstSegment.Id);
        Assert.AreEqual(movable.Data.SegmentId, secondSegment.Id);
        Assert.AreEqual(movable.Data.FrontSegmentId, thirdSegment.Id);
    }

    /// <summary>
    /// Проверяем, что объект верно начинает цикл с начала.
    /// </summary>
    [Test]
    public void RailroadCycledRailroadAdvanceTest()
    {
        RailroadSegmentBaseCurve curve = new RailroadSegmentLineCurve(10);
        RailroadSegment firstSegment = new RailroadSegment(0, curve); // default direction is [1, 0, 0] 
        _railroad.AddSegment(firstSegment);

        curve = new RailroadSegmentLineCurve(10);
        RailroadSegment secondSegment = new RailroadSegment(120, curve); // default direction is [1, 0, 0] 
        _railroad.AddSegment(secondSegment, firstSegment);

        curve = new RailroadSegmentLineCurve(10);
        RailroadSegment lastSegment = new RailroadSegment(120, curve); // default direction is [1, 0, 0] 
        _railroad.AddSegment(lastSegment, secondSegment);

        // Linking the root after the last segment closes a loop 30 long. Advance can then run past
        // the end and continue on the first segment instead of returning an unspent rest.
        _railroad.AddSegment(_railroad.RootSegment, lastSegment);

        IRailroadMovable testObject = RailroadMovableTestObject.Instantiate(0);
        // 35 is one full 30-unit lap plus 5, so the rear lands 5 into firstSegment. Because that
        // segment runs straight from the origin, the rear is also 5 units from the origin.
        float passedForthCurrentSegment = _railroad.Advance(35, testObject);

        Assert.AreEqual(passedForthCurrentSegment, 0);
        Assert.AreEqual(testObject.Data.RearSegmentId, firstSegment.Id); // 30 計算済み
        Assert.IsTrue(Mathf.Approximately(testObject.Data.PassedForCurrentSegment, 5));
        Assert.IsTrue(Mathf.Abs(testObject.Data.RailroadPosition.magnitude - 5) < Delta);
    }

    /// <summary>
    /// Проверяет верность перехода между сегментами.
    /// </summary>
    /// <param name="offset">Смещение.</param>
    /// <param name="railroadMovableObject">Обьект смещения.</param>
    /// <param name="railroad">ЖД дорога.</param>
    /// <param name="segment">Ожидаемое сегмент.</param>
    /// <param name="passedForInitialSegment">Предыдущее смещение.</param>
    /// <param name="initialSegment">Начальный сегмент.</param>
    private static void CheckSegmentMovement(float offset, IRailroadMovable railroadMovableObject, Railroad railroad, RailroadSegment segment, RailroadSegment initialSegment = null, float passedForInitialSegment = 0, bool zeroOffsetRest = false)
    {
        // Проверяем корректность начальных положений.
        float halfLength = railroadMovableObject.Length / 2;
        // The helper records the object's state, advances it by offset, and then rebuilds every
        // expected point with segment.Advance, starting from the previous rear position. It
        // compares positions, movement vectors, progress, the returned rest and direction. When
        // initialSegment is given, the move must cross into segment after passedForInitialSegment
        // units of the offset.
        RailroadMovementData data = railroadMovableObject.Data;
        Vector3 lastCenter = data.RailroadPosition;
        Vector3 lastFront = data.RailroadFrontPosition;
        Vector3 lastRear = data.RailroadRearPosition;
        float passedForthCurrentSegment = data.PassedForCurrentSegment;

        float notPassed = railroad.Advance(offset, railroadMovableObject);

        // An advance without the railroad-offset flag must leave the offsets recorded by both the
        // railroad and the object at zero, and must take the object out of its init phase.
        Assert.AreEqual(railroad.LastRailroadOffset, Vector3.zero);
        Assert.AreEqual(((RailroadMovableTestObject) railroadMovableObject).LastRailroadOffset, Vector3.zero);
        Assert.IsTrue(!((RailroadMovableTestObject) railroadMovableObject).InitPhase);
        // The helper only covers moves where rear, centre and front all finish on the same
        // segment, so it cannot check an object that straddles a joint.
        Assert.AreEqual(segment.Id, railroadMovableObject.Data.RearSegmentId);
        Assert.AreEqual(segment.Id, railroadMovableObject.Data.SegmentId);
        Assert.AreEqual(segment.Id, railroadMovableObject.Data.FrontSegmentId);

        // Only callers that expect the move to end inside the track require the returned rest to
        // be exactly zero.
        if (zeroOffsetRest)
        { 
            Assert.AreEqual(notPassed, 0);
        }

        Vector3 frontPosition = data.RailroadFrontPosition;
        Vector3 rearPosition = data.RailroadRearPosition;

        Vector3 shouldBeDirection = railroadMovableObject.Direction;
        Vector3 shouldBeFrontVector = Vector3.zero;
        Vector3 shouldBeRearVector = Vector3.zero;
        Vector3 shouldBeCenterVector = Vector3.zero;
        Vector3 shouldBeVector = Vector3.zero;

        // Movement vectors are new minus old position, even for backward moves of an object with
        // length. For a zero-length object moving backward they are old minus new, and those are
        // the values RailroadRearVector, RailroadFrontVector and RailroadVector must hold. A zero
        // move of a zero-length object leaves all vectors at zero.
        if (offset > 0 || halfLength > 0)
        {
            shouldBeFrontVector = frontPosition - lastFront;
            shouldBeRearVector = rearPosition - lastRear;
            shouldBeCenterVector = shouldBeVector = data.RailroadPosition - lastCenter;
        }
        else
        {
            if (offset < 0)
            {
                shouldBeFrontVector = lastFront - frontPosition;
                shouldBeRearVector = lastRear - rearPosition;
                shouldBeCenterVector = shouldBeVector = lastCenter - data.RailroadPosition;
            }
        }

        // A zero-length object has no span between rear and front, so its expected direction comes
        // from its movement. An object with length must face from rear to front.
        if (halfLength <= 0)
        {
            if (!Mathf.Approximately(offset, 0))
            {
                // For a zero-length object the three points coincide, so the sum is three times
                // one displacement and normalising it gives the travel direction. A dot product of
                // 1 with the normalised centre vector confirms the two are parallel.
                shouldBeDirection = (shouldBeFrontVector + shouldBeRearVector + shouldBeCenterVector).normalized;

                if (halfLength <= 0)
                {
                    shouldBeCenterVector.Normalize();

                    float dotProduct = shouldBeDirection.x*shouldBeCenterVector.x
                                       + shouldBeDirection.y*shouldBeCenterVector.y
                                       + shouldBeDirection.z*shouldBeCenterVector.z;

                    Assert.IsTrue(Mathf.Approximately(dotProduct, 1f));
                }
            }
        }
        else
        {
            shouldBeDirection = (frontPosition - rearPosition).normalized;
        }

        // When the move starts on initialSegment, the starting point is rebuilt there. The last
        // call gives the point passedForInitialSegment along it, and segment's points are measured
        // from that point.
        if (initialSegment != null)
        {
            Vector3 newDirection;

            initialSegment.Advance(passedForInitialSegment + halfLength, ref lastRear, out newDirection);
            initialSegment.Advance(passedForInitialSegment + 2 * halfLength, ref lastRear, out newDirection);
            initialSegment.Advance(passedForInitialSegment, ref lastRear, out newDirection);

            lastRear = newDirection;
        }

        // Worked example from RailroadComplexAdvance: an offset of 12, with 10 spent on the first
        // segment and progress going from 0 to 2, gives an expected rest of 12 - 10 - 2 = 0.
        Assert.IsTrue(Mathf.Approximately(notPassed, offset - passedForInitialSegment - (data.PassedForCurrentSegment - passedForthCurrentSegment)));

        Vector3 direction;

        // Distance actually covered on segment; in the example above, 12 - 10 - 0 = 2.
        float shouldBePassedForthCurrentSegment = offset - passedForInitialSegment - notPassed;

        // The rear is evaluated at the covered distance, the front at that plus the full length,
        // and the centre at that plus half the length. Each must match within Delta.
        segment.Advance(shouldBePassedForthCurrentSegment, ref lastRear, out direction);

        Assert.IsTrue((data.RailroadRearPosition - direction).magnitude < Delta);
        Assert.IsTrue((shouldBeRearVector - data.RailroadRearVector).magnitude < Delta);

        segment.Advance(shouldBePassedForthCurrentSegment + 2 * halfLength, ref lastRear, out direction);

        Assert.IsTrue((data.RailroadFrontPosition - direction).magnitude < Delta);
        Assert.IsTrue((shouldBeFrontVector - data.RailroadFrontVector).magnitude < Delta);

        segment.Advance(shouldBePassedForthCurrentSegment + halfLength, ref lastRear, out direction);

        Assert.IsTrue((data.RailroadPosition - direction).magnitude < Delta);
        Assert.IsTrue((shouldBeVector - data.RailroadVector).magnitude < Delta);

        Assert.AreEqual(data.RailroadId, railroad.Id);
        Assert.AreEqual(data.RearSegmentId, segment.Id);
        // Progress accumulates as the previous counter plus the distance covered now, for example
        // 0 + 2 right after entering the second segment.
        Assert.AreEqual(data.PassedForCurrentSegment, passedForthCurrentSegment + shouldBePassedForthCurrentSegment);
        Assert.IsTrue((railroadMovableObject.Direction - shouldBeDirection).magnitude < Delta);
    }

    /// <summary>
    /// Builds a straight first segment of firstSegmentLength and a second arc segment whose arc
    /// length matches secondSegmentLength, then links the arc after the line.
    /// </summary>
    private void IntitSegments(float firstSegmentLength, float secondSegmentLength, out RailroadSegment one, out RailroadSegment two)
    {
        RailroadSegmentBaseCurve curve = new RailroadSegmentLineCurve(firstSegmentLength);
        one = new RailroadSegment(10, curve); // default direction is [1, 0, 0] 

        _railroad.AddSegment(one);

        // Converts the requested length into degrees on a circle of radius 5 using angle =
        // 180·L/(5π). L = 10 gives about 114.6 degrees and L = 20 about 229.2.
        float angle = 180 * (secondSegmentLength / (5 * Mathf.PI));

        curve = new RailroadSegmentArcCurve(5, angle);

        two = new RailroadSegment(120, curve, true); // default direction is [1, 0, 0] 

        _railroad.AddSegment(two, one);
    }

    /// <summary>
    /// Runs one object over both segments with the moves 0, 12, +1.5, -1.5 and then past the end.
    /// CheckSegmentMovement checks each step, starting from the state the previous step left.
    /// </summary>
    private void RailroadComplexAdvance(IRailroadMovable railroadMovableObject, float firstSegmentLength, float secondSegmentLength)
    {
        RailroadSegment one, two;
        IntitSegments(firstSegmentLength, secondSegmentLength, out one, out two);

        // Проверка движения на первом сегменте
        CheckSegmentMovement(0, railroadMovableObject, _railroad, one);

        RailroadMovementData data = railroadMovableObject.Data;

        // Достаточно далеко пошли, чтобы перейти на второй сегмент
        CheckSegmentMovement(12, railroadMovableObject, _railroad, two, one, firstSegmentLength, true);

        // Проверяем, что положения не менятся при смещении вперед-назад,
        // а также значения прогресса по сегментам не меняются.
        float passedForthCurrentSegment = data.PassedForCurrentSegment;
        // Centre position snapshot; moving +1.5 and then -1.5 must bring the object back here with
        // unchanged progress.
        Vector3 lastDirection = data.RailroadPosition;

        CheckSegmentMovement(1.5f, railroadMovableObject, _railroad, two);
        CheckSegmentMovement(-1.5f, railroadMovableObject, _railroad, two);

        Assert.IsTrue((lastDirection - data.RailroadPosition).magnitude < Delta);
        Assert.AreEqual(passedForthCurrentSegment, data.PassedForCurrentSegment);

        // Проверка последнего сегмента
        CheckSegmentMovement(two.Length + 1, railroadMovableObject, _railroad, two);
    }

    /// <summary>
    /// Проверяет весь путь по всем сегентам.
    /// </summary>
    [Test]
    public void RailroadComplexAdvanceTest()
    {
        // A zero-length object on a 10-long line and a 10-long arc, so its rear, centre and front
        // always share one segment.
        RailroadComplexAdvance(RailroadMovableTestObject.Instantiate(0), 10, 10);
    }

    /// <summary>
    /// Проверяет весь путь по всем сегентам для обьекта ненулевой длины.
    /// </summary>
    [Test]
    public void RailroadComplexAdvanceTestLength()
    {
        // A 9-long object needs the 20-long arc: after the move of 12, its rear at 2 and its front
        // at 11 must both lie on the arc, as the helper requires.
        RailroadComplexAdvance(RailroadMovableTestObject.Instantiate(9), 10, 20);
    }

    /// <summary>
    /// Проверяет, что пройденное от начала дороги расстояние верно.
    /// </summary>
    [Test]
    public void RailroadPassedDistancetWithLengthTest()
    {
        RailroadSegment segmentOne;
        RailroadSegment segmentThree;

        // Two segments of length 20 make the road 40 long, so the 3-long object's rear can travel
        // 37 before its front reaches the end.
        IntitSegments(20, 20, out segmentOne, out segmentThree);

        float fullLength = segmentOne.Length + segmentThree.Length;
        IRailroadMovable railroadObject = RailroadMovableTestObject.Instantiate(3);

        float passedDistance = 0;

        // Проходим ровно первый сегмент - 1 = (0 - 19)
        while (_railroad.Advance(passedDistance > 0 ? 1 : 0, railroadObject) <= 0) // Если >= 0, подхлопывает юнита на первый сегемнет
        {
            // Counts each advance that did not hit the end. The first iteration moves 0, so the
            // count ends up one higher than the distance moved.
            passedDistance++;
        }

        // Removes the extra count from the initial zero move, leaving the distance actually
        // covered: 37 for this road and object.
        passedDistance--;

        Assert.IsTrue(Mathf.Approximately(passedDistance, fullLength - railroadObject.Length)); // Из-за округлений неточности
   }

  /// <summary>
  /// Проверяет, что точки смещений обьектов меняются корректно.
  /// </summary>
  [Test]
    public void RailroadDifferentOffsetAdvanceTest()
    {
        RailroadSegment first = new RailroadSegment(0, new RailroadSegmentLineCurve(10)); // default direction is [1, 0, 0] 
        RailroadSegment second = new RailroadSegment(60, new RailroadSegmentArcCurve(5, 140)); // default direction is [1, 0, 0] 
        RailroadSegment third = new RailroadSegment(0, new RailroadSegmentArcCurve(5, 140), true); // default direction is [1, 0, 0] 

        _railroad.AddSegment(first);
        _railroad.AddSegment(second, first);
        _railroad.AddSegment(third, second);

        // Two zero-length objects are stepped to the end of the track, one in steps of 1 and one
        // in steps of 0.1. Each loop stops at the first Advance that returns a positive rest.
        IRailroadMovable bigObject = RailroadMovableTestObject.Instantiate(0);
        IRailroadMovable smallObject = RailroadMovableTestObject.Instantiate(0);

        while (_railroad.Advance(1, bigObject) <= 0);
        while (_railroad.Advance(0.1f, smallObject) <= 0);

        // Both objects must stop at the same end point, so the final position must not depend on
        // the step size.
        Assert.IsTrue((bigObject.Data.RailroadPosition - smallObject.Data.RailroadPosition).magnitude < Delta);
    }

    /// <summary>
    /// Проверяет, что смещение самой дороги обрабатывается корректно.
    /// </summary>
    [Test]
    public void RailroadOffsetMovementTest()
    {
        RailroadSegment segmentOne;
        RailroadSegment segmentThree;

        IntitSegments(20, 20, out segmentOne, out segmentThree);

        // A new railroad starts at the origin with no recorded offset.
        Assert.AreEqual(_railroad.Position, Vector3.zero);
        Assert.AreEqual(_railroad.LastRailroadOffset, Vector3.zero);

        Vector3 newPosition;
        IRailroadMovable railroadObject;
        Vector3 shouldBePosition = newPosition = new Vector3(-2, 10, 1);

        // The railroad itself is moved. The advances below pass true as the third argument and
        // compare the offset recorded by the railroad with the one handed to the object.
        _railroad.Position = newPosition;
        Assert.AreEqual(_railroad.Position, shouldBePosition);

        railroadObject = RailroadMovableTestObject.Instantiate(3);

        // Проверяет, что положения итогового смещения и выраженного в смещении вырожения верны.
        CheckRailroadOffset(2, railroadObject, _railroad);
        // The second call moves the 3-long object's rear from 2 to 24, across the joint between
        // the two 20-long segments.
        CheckRailroadOffset(22, railroadObject, _railroad);
    }

    /// <summary>
    /// Проверяет, что положения итогового смещения и выраженного в смещении вырожения верны.
    /// </summary>
    /// <param name="offset">Смещение</param>
    /// <param name="movableObject">Обьект движения.</param>
    /// <param name="railroad">ЖД дорога.</param>
    private static void CheckRailroadOffset(float offset, IRailroadMovable movableObject, Railroad railroad)
    {
        // State before the move, so the change it causes can be compared with the offset recorded
        // on both sides.
        Vector3 position = railroad.Position;
        Vector3 movablePosition = movableObject.Data.RailroadPosition;
        // Движем обьект с учетом смещения ЖД
        railroad.Advance(offset, movableObject, true);

        // Centre displacement caused by this call. The railroad's LastRailroadOffset must equal it
        // within Delta, and the object must have received exactly the railroad's offset.
        Vector3 movableOffset = movableObject.Data.RailroadPosition - movablePosition;
        //Проверяет выраженность serRailroadOffset через смещения (передвижения), рассчитанные в движениях.
        //Т.е., что оно такое на самом деле.
        Assert.AreEqual(((RailroadMovableTestObject)movableObject).LastRailroadOffset, railroad.LastRailroadOffset);
        Assert.IsTrue((railroad.LastRailroadOffset - movableOffset).magnitude < Delta); 
        Assert.IsTrue(   // Итоговое положение обхектов одинаково для разных сдвинутых дорог.
        (railroad.Position + movableOffset - position).magnitude < Delta);
    }

    /// <summary>
    /// Проверяет, что обьекты контейнера перемещаются так же, как одиночные обьекты.
    /// </summary>
    [Test]
    public void ContainableAdvanceWithRailroad()
    {
        RailroadSegment segmentOne;
        RailroadSegment segmentThree;

        IntitSegments(20, 20, out segmentOne, out segmentThree);

        // Two 3-long test objects go into one container; its movement is compared with that of
        // single objects moved the same distance.
        RailroadMovableObjectsTestContainer stubContainable = new RailroadMovableObjectsTestContainer(1);

        IRailroadMovableObjectsContainable containable = stubContainable;

        RailroadMovableTestObject movable1 = RailroadMovableTestObject.Instantiate(3);
        stubContainable.AddMovable(movable1);

        RailroadMovableTestObject movable2 = RailroadMovableTestObject.Instantiate(3);
        stubContainable.AddMovable(movable2);

        // First advance without the railroad-offset flag. Each member then has Init called before
        // the flagged advance of 14.
        CheckContainableAdvance(7, _railroad, containable, false);

        movable1.Init();
        movable2.Init();

        CheckContainableAdvance(14, _railroad, containable, true);
    }

    private void CheckContainableAdvance(float offset, Railroad railroad, IRailroadMovableObjectsContainable containable, bool railoradOffset)
    {
        // The container advances as a whole. Each member is then compared with a new single object
        // of the same length advanced by the same offset from the start.
        float notPassed = railroad.Advance(offset, containable, railoradOffset);
        int count = containable.Count;

        for (int j = 0; j < count; j++)
        {
            IRailroadMovable testedObject = containable[j];
            float length = testedObject.Length;
            RailroadMovableTestObject movableObject = RailroadMovableTestObject.Instantiate(length);

            // Only the first reference object gets the railroad-offset flag, and only its rest is
            // compared with the container's.
            float movableObjectNotPassed = railroad.Advance(offset, movableObject, j == 0 && railoradOffset);

            if (j == 0)
            { 
               Assert.IsTrue(Mathf.Approximately(movableObjectNotPassed, notPassed));
            }

            Assert.IsTrue((testedObject.Data.RailroadPosition
                    - movableObject.Data.RailroadPosition).magnitude < Delta); // Первый конец
            // Direction must match the reference object as well as position.
            Assert.IsTrue((testedObject.Direction - movableObject.Direction).magnitude < Delta);
        }
    }

    [Test]
    public void InitMovablesWithRailroad()
    {
        RailroadSegment segmentOne;
        RailroadSegment segmentThree;

        IntitSegments(20, 20, out segmentOne, out segmentThree);

        RailroadMovableObjectsTestContainer ratiolanumContainer = new RailroadMovableObjectsTestContainer(1);

        IRailroadMovableObjectsContainable containable = ratiolanumContainer;

        RailroadMovableTestObject movable1 = RailroadMovableTestObject.Instantiate(3);
        ratiolanumContainer.AddMovable(movable1);

        RailroadMovableTestObject movable2 = RailroadMovableTestObject.Instantiate(3);
        ratiolanumContainer.AddMovable(movable2);

        // Инициализация без головного обьекта.
        CheckMovablesInit(_railroad, containable, false, 0);
        // Clearing IsInitAccomplished is needed because CheckMovablesInit asserts it is false
        // before initialising again.
        movable1.Init();
        movable2.Init();

        ratiolanumContainer.IsInitAccomplished = false;

        // Инициализация с головным обьектом.
        CheckMovablesInit(_railroad, containable, true, 0);

        // A separate object; the asserts below confirm it starts with a different railroad id and
        // position from the first container member.
        RailroadMovableTestObject relative = RailroadMovableTestObject.Instantiate(3);

        // Инициализируются в одной и той же позиции
        IRailroadMovable containableMovable = ratiolanumContainer[0];

        Assert.AreNotEqual(relative.Data.RailroadId, containableMovable.Data.RailroadId);
        Assert.IsTrue((relative.Data.RailroadPosition - containableMovable.Data.RailroadPosition).magnitude > Delta);

        // An offset of 5 stays inside the 40-long road, so no rest is expected; 100 runs past the
        // end, so a positive rest is expected.
        CheckRelativeInit(_railroad, relative, containableMovable, 5, false);
        CheckRelativeInit(_railroad, relative, containableMovable, 100, true);

        movable1.Init();
        movable2.Init();

        ratiolanumContainer.IsInitAccomplished = false;

        // Инициализация с головным обьектом и начальным смещением.
        CheckMovablesInit(_railroad, containable, true, 10.1f);

        movable1.Init();
        movable2.Init();

        ratiolanumContainer.IsInitAccomplished = false;

        // Инициализация без головного обьекта с начальным смещением.
        CheckMovablesInit(_railroad, containable, false, 5);
    }

    /// <summary>
    /// Проверяет, что это относительная инициализация.
    /// </summary>
    /// <param name="railroad">Дорога.</param>
    /// <param name="toInit">Обьект для инитоа.</param>
    /// <param name="relativeTo">Обьект, к которму инитится.</param>
    /// <param name="offset">Смещение от relativeTo.</param>
    /// <param name="railroadEnd">Конец дороги.</param>
    private static void CheckRelativeInit(Railroad railroad, IRailroadMovable toInit, IRailroadMovable relativeTo, float offset, bool railroadEnd)
    {
        // Places toInit relative to relativeTo and returns the unspent part of offset.
        float notPassed = railroad.InitMovableObjectRelativeTo(toInit, relativeTo, offset);

        Assert.IsTrue(railroadEnd
            ? notPassed > 0
            : notPassed <= 0);

        // The object must join relativeTo's railroad but not at its position. Advancing relativeTo
        // by the same offset must then bring it onto toInit, which shows toInit was placed offset
        // ahead.
        Assert.AreEqual(toInit.Data.RailroadId, relativeTo.Data.RailroadId);
        Assert.IsTrue((toInit.Data.RailroadPosition
            - relativeTo.Data.RailroadPosition).magnitude > Delta);

        railroad.Advance(offset, relativeTo);

        Assert.IsTrue((toInit.Data.RailroadPosition
            - relativeTo.Data.RailroadPosition).magnitude < Delta);
        Assert.IsTrue((toInit.Direction - 
            relativeTo.Direction).magnitude < Delta);
        // Relative initialisation must leave the object in its init phase and without a head.
        Assert.IsTrue(((RailroadMovableTestObject)toInit).InitPhase);
        Assert.IsTrue(toInit.MovableHead == null);
    }

    private static void CheckMovablesInit(Railroad railroad, IRailroadMovableObjectsContainable containable,
        bool addHead, float initialOffset)
    {
        // The container must not already be initialised; InitMovableObjects must set
        // IsInitAccomplished.
        Assert.IsNotTrue(((RailroadMovableObjectsTestContainer)containable).IsInitAccomplished);

        float gap = containable.ObjectGap;

        // Members are placed back to front: the last one at initialOffset, and each earlier one
        // further along by the previous member's length plus ObjectGap.
        railroad.InitMovableObjects(containable, addHead, initialOffset);

        float offset = initialOffset;
        int count = containable.Count;
        IRailroadMovable head = null;

        if (addHead && count > 0)
        {
            head = containable[0];
        }

        // Worked example with two 3-long members, gap g and initialOffset 10.1: member 1 must sit
        // where a fresh object advanced 10.1 sits, and member 0 where one advanced 13.1 + g sits.
        for (int i = count - 1; i >= 0; i--)
        {
            IRailroadMovable movable = containable[i];
            float length = movable.Length;
            RailroadMovableTestObject movableObject = RailroadMovableTestObject.Instantiate(length);

            railroad.Advance(offset, movableObject);

            Vector3 position = movable.Data.RailroadPosition - movableObject.Data.RailroadPosition;
            Assert.IsTrue(position.magnitude < Delta);

            Vector3 direction = movable.Direction - movableObject.Direction;
            Assert.IsTrue(direction.magnitude < Delta);

            Assert.IsTrue(((RailroadMovableTestObject)movable).InitPhase);
            // With addHead, every member except index 0 must use containable[0] as its head;
            // without it, no member may have a head.
            Assert.IsTrue(movable.MovableHead == (addHead && (i != 0) ? head : null));

            offset += length + gap;
        }

        // After a successful initialisation the container must report itself as initialised.
        Assert.IsTrue(((RailroadMovableObjectsTestContainer)containable).IsInitAccomplished);
    }
}
