/*
 * Tests railroad segments and their point, line, arc and composite curves by checking the values
 * they report against geometry the test works out on its own. Most tests build curves and segments
 * directly. Shared helpers hold the repeated assertions: AddSegmentTest, CheckLineCurve,
 * CheckArcCurve and CheckCompositeCurveWithSegment. RotatedDirection, CheckBaseLineDirection and
 * CalculateCirlceCenter compute the expected directions and circle centres by rotating vectors in
 * the XZ plane around the vertical axis. Curves are given a start point and connection angle
 * through Init, or through a segment, before their directions, centres or evaluated positions are
 * compared. The only shared state is _railroad, which is rebuilt before every test.
 */
using NUnit.Framework;
using System;
using UnityEngine;

[TestFixture]
public class RailroadBasicTest : BaseTest
{
    /// <summary>
    /// Empty railroad that SetupTest creates again before each test, so segments added by
    /// RailroadSegmentAddTest never carry over into another test.
    /// </summary>
    private Railroad _railroad;
    /// <summary>
    /// Absolute tolerance of 0.0001 units or degrees, used where a difference is compared with
    /// "&lt;" rather than Mathf.Approximately.
    /// </summary>
    private const float Delta = 0.0001f;

    /// <summary>
    ///     Setup the testcase
    /// </summary>
    [SetUp]
    public override void SetupTest()
    {
        // The base fixture's setup runs before the railroad is created.
        base.SetupTest();

        _railroad = TestHelper.CreateEmptyRailroad();
    }

    /// <summary>
    ///     test Railroad Segment Creation
    /// </summary>
    [Test]
    public void RailroadSegmentCreationTest()
    {
        // Arc with radius 5 and a 60° sweep, so its length is 5·π/3 ≈ 5.236. The expected end
        // point below uses this value.
        var curve = new RailroadSegmentArcCurve(5f, 60f);
        // Arguments are connection angle 0, the curve, not flipped, a default colour, kind
        // Straight and speed limit 120. A segment not yet added to a railroad is expected to have
        // Id -1, no neighbours, and to sit at the origin facing DefaultBaseLineDirection.
        var segment = new RailroadSegment(0, curve, false, new Color(), ERailroadSegmentKind.Straight, 120f);

        Assert.AreEqual(segment.Length, curve.Length);
        // A single, non-composite curve gives exactly one next path.
        Assert.AreEqual(segment.NextPathsCount, 1);
        Assert.IsNull(segment.GetNext(0));
        Assert.AreEqual(segment.Rotation, Quaternion.identity);
        Assert.AreEqual(segment.Flipped, false);
        Assert.AreEqual(segment.Id, -1);
        Assert.IsNull(segment.Next);
        Assert.AreEqual(segment.NextPathIndex, 0);
        Assert.IsNull(segment.Previous);
        Assert.AreEqual(segment.PreviousPathIndex, 0);
        Assert.AreEqual(segment.Curve, curve);
        Assert.AreEqual(segment.Position, Vector3.zero);
        Assert.AreEqual(segment.Direction, RailroadSegment.DefaultBaseLineDirection);
        Assert.AreEqual(segment.BaseLineStartPoint, Vector3.zero);
        // Expected end is the origin plus the default direction scaled by the base line length of
        // the whole arc. CheckArcCurve asserts this length equals the chord, here 2·5·sin(30°) =
        // 5.
        Assert.AreEqual(segment.BaseLineEndPoint, RailroadSegment.DefaultBaseLineDirection*
                                                  curve.CalculateBaseLineLength((5.0f*Mathf.PI)/3.0f, 0));
        Assert.AreEqual(segment.ConnectionAngle, 0);
        // The same base line length is reached through segment.Length instead of the literal arc
        // length.
        Assert.AreEqual(segment.BaseLineLength, curve.CalculateBaseLineLength(segment.Length, 0));
        Assert.AreEqual(segment.EnvironmentColor, new Color());
        Assert.AreEqual(segment.Kind, ERailroadSegmentKind.Straight);
        // Compared with Mathf.Approximately because the speed limit is a float.
        Assert.IsTrue(Mathf.Approximately(segment.SpeedLimit, 120f));
    }

    /// <summary>
    ///     test Railroad Creation
    /// </summary>
    [Test]
    public void RailroadCreationTest()
    {
        // Built locally rather than taken from _railroad, so the fresh-railroad state is checked
        // on its own.
        var railroad = TestHelper.CreateEmptyRailroad();
        // The root segment exists even when the railroad holds no added segments.
        var segment = railroad.RootSegment;

        Assert.IsNotNull(segment);
        Assert.AreEqual(segment.Id, -1);
        // The railroad's Id is 0, while its root segment keeps the unassigned Id -1.
        Assert.AreEqual(railroad.Id, 0);
        Assert.IsTrue(!railroad.Looped);

        Assert.IsNull(segment.Next);
        Assert.IsNull(segment.Previous);

        Assert.IsNotNull(segment.Curve);
        // The root carries a point curve, which has zero length.
        Assert.IsTrue(segment.Curve is RailroadSegmentPointCurve);
        Assert.AreEqual(segment.ConnectionAngle, 0);
        // Count does not include the root segment, so an empty railroad reports 0.
        Assert.AreEqual(railroad.Count, 0);
        Assert.AreEqual(railroad.Position, Vector3.zero);
        Assert.AreEqual(railroad.LastRailroadOffset, Vector3.zero);
    }

    /// <summary>
    ///     test add Segment to Railroad
    /// </summary>
    [Test]
    public void RailroadSegmentAddTest()
    {
        var rootSegment = _railroad.RootSegment;

        Assert.IsNotNull(rootSegment);
        Assert.AreEqual(_railroad.Count, 0);

        // 1. Add first segment to RootSegment
        RailroadSegmentBaseCurve curve = new RailroadSegmentLineCurve(10);
        // Connection angle 0, so the first segment keeps the root's direction.
        var segment1 = new RailroadSegment(0, curve, false, new Color(), ERailroadSegmentKind.Straight, 120f);

        // Passing a null parent makes AddSegmentTest attach the segment to the root segment.
        AddSegmentTest(_railroad, segment1, null, 0);
        var preSegment = segment1;
        // Kept so it can be compared later with segment3, whose turns cancel out.
        var direction = segment1.Direction;

        // 2. Add second segment to previous segment
        curve = new RailroadSegmentLineCurve(1);
        // Turns 10° relative to segment1.
        var segment2 = new RailroadSegment(10, curve, false, new Color(), ERailroadSegmentKind.Straight, 120f);
        AddSegmentTest(_railroad, segment2, preSegment, 0);
        preSegment = segment2;

        // 3. Add third segment to previous segment with negative connection angle
        var segment3 = new RailroadSegment(-10, curve, false, new Color(), ERailroadSegmentKind.Straight, 120f);
        // Turning -10° cancels segment2's +10°, so segment3 should be parallel to segment1.
        AddSegmentTest(_railroad, segment3, preSegment, 0);
        var direction2 = segment3.Direction;

        // Both directions are unit vectors, so a dot product of 1 means they point the same way.
        var dotproduct = direction2.x*direction.x + direction2.y*direction.y + direction2.z*direction.z;
        Assert.IsTrue(Mathf.Approximately(dotproduct, 1.0f));

        // 4. Add fourth segment to previous segment
        preSegment = segment3;

        curve = new RailroadSegmentLineCurve(33);
        // A 120° turn checks that the signed-angle assertion in AddSegmentTest works beyond 90°.
        var segment4 = new RailroadSegment(120, curve, false, new Color(), ERailroadSegmentKind.Straight, 120f);
        AddSegmentTest(_railroad, segment4, preSegment, 0);

        // 5. Add composite segments
        preSegment = segment4;

        // The angle is 180·(10/(5π)) degrees, which is 2 radians ≈ 114.59°. With radius 5 the arc
        // length is 10.
        var arcCurve = new RailroadSegmentArcCurve(5f, 180f*(10/(Mathf.PI*5)));
        var lineCurve = new RailroadSegmentLineCurve(10);
        // The cast makes the array's element type RailroadSegmentBaseCurve, as the composite
        // constructor takes.
        var curves = new[] {lineCurve, arcCurve as RailroadSegmentBaseCurve};
        // Per-subcurve angles. The 5 for path 0 is added to the segment's connection angle in
        // AddSegmentTest, so segment5 is expected to turn 15 + 5 = 20° from segment4.
        var curvesAngles = new float[] {5, 14};
        // All subcurves unflipped.
        var curvesFlips = new bool[2];

        curve = new RailroadSegmentCompositeCurve(curves, curvesAngles, curvesFlips);
        var segment5 = new RailroadSegment(15, curve, false, new Color(), ERailroadSegmentKind.Straight, 120f);
        // The composite gives segment5 two next paths, indices 0 and 1.
        AddSegmentTest(_railroad, segment5, preSegment, 0);

        // 6. Add another segment with branch
        preSegment = segment5;

        arcCurve = new RailroadSegmentArcCurve(12f, 45);
        // Attached to path 0 of segment5, the line subcurve.
        var segment6 = new RailroadSegment(33, arcCurve, false, new Color(), ERailroadSegmentKind.Straight, 120f);
        AddSegmentTest(_railroad, segment6, preSegment, 0);

        // 7. Add third segment with branch
        lineCurve = new RailroadSegmentLineCurve(11.5f);
        var segment7 = new RailroadSegment(89.1f, lineCurve, false, new Color(), ERailroadSegmentKind.Straight, 120f);
        // Attached to path 1 of segment5, the arc branch. AddSegmentTest first asserts that this
        // path is still empty.
        AddSegmentTest(_railroad, segment7, preSegment, 1);
    }

    /// <summary>
    ///     test add segment to railroad
    /// </summary>
    /// <param name="railroad">parent railroad</param>
    /// <param name="segment">current segment</param>
    /// <param name="parent">parent segment</param>
    /// <param name="pathIndex">next path index</param>
    private static void AddSegmentTest(Railroad railroad, RailroadSegment segment, RailroadSegment parent,
        int pathIndex = 0)
    {
        // A null parent stands for the railroad's root segment.
        if (parent == null)
        {
            parent = railroad.RootSegment;
        }

        // Preconditions: the segment is unattached, has no successor, and the parent's chosen path
        // is still free.
        Assert.IsNotNull(segment.Curve);
        Assert.AreEqual(segment.Length, segment.Curve.Length);
        Assert.AreEqual(segment.Id, -1);
        // A composite curve gives one next path per subcurve; a simple curve gives one.
        Assert.AreEqual(segment.NextPathsCount, segment.Curve.CurvesCount);
        Assert.IsNull(segment.GetNext(0));
        Assert.IsNull(parent.GetNext(pathIndex));

        // Count is saved so the add can be checked to grow it by exactly one.
        var count = railroad.Count;
        // AddSegment links the segment under the parent's path pathIndex and returns the id it
        // assigns.
        var id = railroad.AddSegment(segment, parent, pathIndex);

        // The new segment's base line must start exactly where the parent's chosen path ends.
        Assert.AreEqual(parent.GetBaseLineEndPoint(pathIndex), segment.BaseLineStartPoint);
        // The base line length must equal the distance between the line's own start and end
        // points.
        Assert.IsTrue(
            Mathf.Approximately((segment.BaseLineEndPoint - segment.BaseLineStartPoint).magnitude,
                segment.BaseLineLength));
        Assert.AreEqual(segment.BaseLineLength, segment.Curve.CalculateBaseLineLength(segment.Length, 0));
        // The sign of the cross product's y component gives the turn direction around the vertical
        // axis. Vector3.Angle alone is unsigned.
        var parentUpVector = Vector3.Cross(segment.Direction, parent.GetDirection(pathIndex));
        var connectionAngle = segment.ConnectionAngle;
        // For a composite, the segment direction is its path-0 direction, which also includes
        // subcurve 0's angle. For segment5 that gives 15 + 5 = 20°.
        if (segment.Curve.Type == ERailroadSegmentCurveType.Composite)
        {
            connectionAngle += ((RailroadSegmentCompositeCurve) segment.Curve).GetAngle(0);
        }
        // The signed angle is measured against the direction of the parent's chosen path,
        // pathIndex.
        Assert.IsTrue(
            (Mathf.Abs(Mathf.Sign(parentUpVector.y)*Vector3.Angle(segment.Direction, parent.GetDirection(pathIndex)) -
                connectionAngle) < Delta));
        // The rotation must carry DefaultConstants.RailroadDirection onto the segment's direction.
        Assert.AreEqual(segment.Rotation,
            Quaternion.FromToRotation(DefaultConstants.RailroadDirection, segment.Direction));
        Assert.AreEqual(segment.Id, id);
        // Both link directions are checked: the child's Previous and PreviousPathIndex here, and
        // the parent's GetNext below.
        Assert.AreEqual(segment.Previous, parent);
        Assert.AreEqual(segment.PreviousPathIndex, pathIndex);
        Assert.AreEqual(parent.GetNext(pathIndex), segment);

        // NextPathIndex selects which path Next follows, so selecting pathIndex must make Next
        // return the new segment.
        parent.NextPathIndex = pathIndex;
        Assert.AreEqual(parent.Next, segment);

        // The selection is restored to path 0, the default, after the check.
        parent.NextPathIndex = 0;
        Assert.AreEqual(parent.NextPathIndex, 0);

        // Exactly one segment is added per call.
        Assert.AreEqual(railroad.Count, ++count);
        // Ids grow along the chain; the root has -1, so any assigned id passes against it.
        Assert.IsTrue(id > parent.Id);
        // The railroad indexer looks segments up by the id AddSegment returned.
        Assert.AreEqual(railroad[id], segment);
        // A newly added segment is a leaf until something is attached to it.
        Assert.IsTrue(segment.Next == null);
    }

    /// <summary>
    ///     test RailroadSegmentPointCurve
    /// </summary>
    [Test]
    public void RailroadSegmentPointCurveTest()
    {
        // The constructor is given 10, yet the point curve reports length 0.
        RailroadSegmentBaseCurve curve = new RailroadSegmentPointCurve(10);

        Assert.AreEqual(curve.Type, ERailroadSegmentCurveType.Point);
        Assert.AreEqual(curve.Length, 0.0f);
        // Defaults shared by every simple curve: Key -1, RetainedId -1, no ViewUri, and one
        // sub-curve that is the curve itself.
        Assert.AreEqual(curve.Key, -1.0f);
        Assert.AreEqual(curve.RetainedId, -1);
        Assert.AreEqual(curve.CurvesCount, 1);
        Assert.AreEqual(curve[0], curve);
        Assert.IsTrue(curve.ViewUri == null);
        // A point has no direction, so its base line direction is the zero vector.
        Assert.AreEqual(curve.BaseLineDirection, Vector3.zero);
        Assert.AreEqual(curve.CalculateBaseLineLength(10f, 0), 0f);

        var pos = new Vector3(7f, 3.1f, 11f);
        Vector3 curvePos;
        // Any offset leaves the position where it was. Here offset 5 must return pos unchanged.
        curve.Evaluate(5f, ref pos, out curvePos, 0);
        Assert.AreEqual(pos, curvePos);
    }

    /// <summary>
    ///     test RailroadSegmentLineCurve
    /// </summary>
    [Test]
    public void RailroadSegmentLineCurveTest()
    {
        var pos = new Vector3(10, 3, 11);
        // Cases cover a negative offset (moving backwards), a reversal of 180°, a 120° turn and
        // several lengths.
        CheckLineCurve(5f, 0f, 1f, pos);
        CheckLineCurve(-5, 0f, 2.5f, pos);
        CheckLineCurve(5f, 180f, 3.2f, pos);
        CheckLineCurve(5f, 120f, 0.5f, pos);

        // The same check is repeated from a start point with negative coordinates.
        pos = new Vector3(4f, -3f, -11f);
        CheckLineCurve(5f, 0f, 1f, pos);
    }

    /// <summary>
    ///     test LinerCuve
    /// </summary>
    /// <param name="offset">offset</param>
    /// <param name="connectionAngle">connection angle</param>
    /// <param name="curveLength">curve length</param>
    /// <param name="inPosition">position</param>
    private static void CheckLineCurve(float offset, float connectionAngle, float curveLength, Vector3 inPosition)
    {
        RailroadSegmentBaseCurve curve = new RailroadSegmentLineCurve(curveLength);

        Assert.AreEqual(curve.Type, ERailroadSegmentCurveType.Line);
        Assert.AreEqual(curve.Key, -1.0f);
        Assert.AreEqual(curve.RetainedId, -1);
        Assert.AreEqual(curve.CurvesCount, 1);
        Assert.AreEqual(curve[0], curve);
        Assert.IsTrue(curve.ViewUri == null);

        // Init sets the base line direction from the connection angle. It runs before Evaluate and
        // the direction check that depend on it.
        curve.Init(ref inPosition, connectionAngle, false);

        Vector3 curvePos;
        curve.Evaluate(offset, ref inPosition, out curvePos, 0);

        // A line evaluates to start + direction·offset. With offset -5 the expected point lies 5
        // units behind the start.
        var targetPosition = inPosition + curve.BaseLineDirection*offset;
        Assert.IsTrue(Mathf.Approximately((targetPosition - curvePos).magnitude, 0));

        CheckBaseLineDirection(curve, connectionAngle);
        // For a straight line, the base line length equals the curve length.
        var outLength = curve.CalculateBaseLineLength(curveLength, 0);

        Assert.AreEqual(curveLength, curve.Length);
        Assert.IsTrue(Mathf.Approximately(curveLength, outLength));
    }

    /// <summary>
    ///     test BaseLineDirection
    /// </summary>
    /// <param name="curve">curve</param>
    /// <param name="connectionAngle">connection angle</param>
    private static void CheckBaseLineDirection(RailroadSegmentBaseCurve curve, float connectionAngle)
    {
        var baseLineDirection = curve.BaseLineDirection;

        // The expected direction is the default direction rotated by the connection angle in the
        // XZ plane, with y untouched. For 180° the x and z components change sign.
        var expectedBaseLineDirection = RailroadSegmentBaseCurve.defaultBaseLineDirection;
        var dx = expectedBaseLineDirection.x;
        var dz = expectedBaseLineDirection.z;

        var cosineAngle = Mathf.Cos(connectionAngle*Mathf.Deg2Rad);
        var sineAngle = Mathf.Sin(connectionAngle*Mathf.Deg2Rad);

        // Standard 2D rotation: x' = x·cos − z·sin and z' = x·sin + z·cos.
        expectedBaseLineDirection.x = dx*cosineAngle - dz*sineAngle;
        expectedBaseLineDirection.z = dx*sineAngle + dz*cosineAngle;
        expectedBaseLineDirection.Normalize();

        // Dot product of 1 with the curve's direction means both unit vectors point the same way.
        var dotProduct = expectedBaseLineDirection.x*baseLineDirection.x +
                         expectedBaseLineDirection.y*baseLineDirection.y +
                         expectedBaseLineDirection.z*baseLineDirection.z;

        Assert.IsTrue(Mathf.Approximately(dotProduct, 1));
    }

    /// <summary>
    ///     test ArcCurve radius angle length
    /// </summary>
    [Test]
    public void RailroadSegmentArcCurveTest()
    {
        // 180·(10/(5π)) degrees is 2 radians ≈ 114.59°, so with radius 5 the arc length is 10, as
        // asserted below.
        const float angle = 180f*(10/(Mathf.PI*5));
        var arcCurve = new RailroadSegmentArcCurve(5, angle);
        var initPosition = new Vector3(0.0f, 0f, 0);

        // Initialised at the origin with connection angle 0, so the base line direction should
        // equal the default direction.
        arcCurve.Init(ref initPosition, 0, false);
        Assert.IsTrue(Mathf.Approximately(5, arcCurve.Radius));
        Assert.IsTrue(Mathf.Approximately(10, arcCurve.Length));

        RailroadSegmentBaseCurve curve = arcCurve;
        Assert.IsTrue(Mathf.Approximately(angle, arcCurve.Angle));

        // Chord = 2·r·sin(θ/2) = 10·sin(1 rad) ≈ 8.415.
        var chord = 2f*5*Mathf.Sin(angle*0.5f*Mathf.Deg2Rad);

        var baseLineDirection = curve.BaseLineDirection;
        var expectedBaseLineDirection = RailroadSegmentBaseCurve.defaultBaseLineDirection;
        Assert.IsTrue(Mathf.Approximately(expectedBaseLineDirection.x*baseLineDirection.x +
                                          expectedBaseLineDirection.y*baseLineDirection.y +
                                          expectedBaseLineDirection.z*baseLineDirection.z, 1));

        // The centre is found from the start point by rotating the chord direction by
        // acos(4.2075/5) ≈ 0.571 rad and stepping out by the radius.
        var circleCenter1 = CalculateCirlceCenter(ref initPosition, ref baseLineDirection, 5f, chord, false);
        var endPoint = initPosition + baseLineDirection*chord;
        // From the chord's far end the rotation is π − 0.571 rad. That must land on the same
        // centre, which confirms the construction.
        var circleCenter2 = CalculateCirlceCenter(ref endPoint, ref baseLineDirection, 5f, chord, false, true);

        Assert.IsTrue((circleCenter1 - circleCenter2).magnitude < Delta);
        // The centre must be one radius away from both ends of the chord.
        Assert.IsTrue(Mathf.Approximately((circleCenter1 - initPosition).magnitude, 5f));
        Assert.IsTrue(Mathf.Approximately((circleCenter1 - endPoint).magnitude, 5f));

        Vector3 outPosition;
        // Center is read after an Evaluate call and must agree with both independently computed
        // centres.
        curve.Evaluate(5, ref initPosition, out outPosition, 0);
        Assert.IsTrue(Mathf.Approximately((circleCenter1 - arcCurve.Center).magnitude, 0f));
        Assert.IsTrue((circleCenter2 - arcCurve.Center).magnitude < Delta);

        var startPosition = new Vector3(2f, 2f, 2f);
        Vector3 endPosition;
        Vector3 evaluatedPosition;
        // Radius 1 and length 3 give a sweep of about 171.9°. The returned curve is reused for a
        // round-trip check.
        var checkedCurve = CheckArcCurve(ref startPosition, out endPosition, 2f, 0f, 1f, 3f);
        // Evaluating -2 from the end point must move back along the arc to the start, undoing the
        // +2 step.
        checkedCurve.Evaluate(-2f, ref endPosition, out evaluatedPosition, 0);
        Assert.IsTrue((evaluatedPosition - startPosition).magnitude < Delta);
        // Evaluating +2 from the start must reproduce the end point that CheckArcCurve computed.
        checkedCurve.Evaluate(2f, ref startPosition, out evaluatedPosition, 0);
        Assert.IsTrue((evaluatedPosition - endPosition).magnitude < Delta);

        startPosition = new Vector3(1f, 3f, 10f);
        // Radius 7, length 5: the same backward round trip on a wider, shallower arc.
        var secondCurve = CheckArcCurve(ref startPosition, out endPosition, 2f, 0f, 7f, 5f);
        Vector3 backPosition;
        secondCurve.Evaluate(-2f, ref endPosition, out backPosition, 0);
        Assert.IsTrue((backPosition - startPosition).magnitude < Delta);

        // Connection angles of 120° and -60° check that the centre and evaluation follow a rotated
        // base line; the returned curves are not used.
        CheckArcCurve(ref startPosition, out endPosition, 2f, 120f, 10f, 5f);
        CheckArcCurve(ref startPosition, out endPosition, 2f, -60f, 10f, 5f);

        startPosition = new Vector3(-2f, 2f, 21f);
        // A flipped arc bends the other way, and the same forward and backward round trip must
        // still hold.
        checkedCurve = CheckArcCurve(ref startPosition, out endPosition, 2f, 10f, 1f, 3f, true);
        checkedCurve.Evaluate(-2f, ref endPosition, out evaluatedPosition, 0);
        Assert.IsTrue((evaluatedPosition - startPosition).magnitude < Delta);
        checkedCurve.Evaluate(2f, ref startPosition, out evaluatedPosition, 0);
        Assert.IsTrue((evaluatedPosition - endPosition).magnitude < Delta);
    }

    [Test]
    public void RailroadSegmentCompositeCurveTest()
    {
        // Arc of radius 5 and 2 rad (length 10) combined with a line of length 10 into a two-path
        // composite.
        var arcCurve = new RailroadSegmentArcCurve(5f, 180f*(10/(Mathf.PI*5)));
        var lineCurve = new RailroadSegmentLineCurve(10f);
        var curves = new[] {lineCurve, arcCurve as RailroadSegmentBaseCurve};
        // All subcurve angles are 0, so both paths start along the segment's own connection
        // direction.
        var curvesAngles = new float[2];
        var curvesFlips = new bool[2];
        float offset = 5;

        // Position from which Evaluate and Advance are run in every case below.
        var inPosition = new Vector3(1, -2, -0.5f);

        // Point where the segment and the composite curve are initialised.
        var line = new Vector3(0, 0, 0);
        var connectionAngle = 0f;

        // Case 1: connection angle 0, not flipped.
        CheckCompositeCurveWithSegment(curves, curvesAngles, curvesFlips, offset, ref inPosition, ref line,
            connectionAngle, false);

        // New curve objects are built for the next case rather than reusing those initialised in
        // the previous call.
        arcCurve = new RailroadSegmentArcCurve(5f, 180f*(10/(Mathf.PI*5)));
        lineCurve = new RailroadSegmentLineCurve(10f);
        curves = new[] {lineCurve, arcCurve as RailroadSegmentBaseCurve};

        // Path 0 turns 15° more than the connection angle, and path 1 is 10° off path 0, mirrored
        // because this case is flipped.
        curvesAngles = new[] {15f, 10f};

        line = new Vector3(-0.5f, 12f, 33f);
        offset = 7;
        connectionAngle = 22;

        // Case 2: connection 22°, flipped. Expected path directions are 37° and 27°.
        CheckCompositeCurveWithSegment(curves, curvesAngles, curvesFlips, offset, ref inPosition, ref line,
            connectionAngle, true);

        arcCurve = new RailroadSegmentArcCurve(5f, 180f*(10/(Mathf.PI*5)));
        lineCurve = new RailroadSegmentLineCurve(10f);
        // Third subcurve: radius 12, 30° sweep.
        var arcCurve1 = new RailroadSegmentArcCurve(12f, 30f);
        curves = new[]
        {
            arcCurve, lineCurve,
            arcCurve1 as RailroadSegmentBaseCurve
        };

        // With connection -30° and flipped, the expected directions are -35° for path 0, -50° for
        // path 1 and -15° for path 2.
        curvesAngles = new[] {-5f, 15f, -20f};
        // Only the last subcurve is flipped. For arcs this combines by XOR with the segment's
        // flip, checked on the centre below.
        curvesFlips = new[] {false, false, true};

        inPosition = new Vector3(-11, -2, 2.5f);
        line = new Vector3(0.5f, 12f, -33f);
        offset = 3;
        connectionAngle = -30;

        CheckCompositeCurveWithSegment(curves, curvesAngles, curvesFlips, offset, ref inPosition, ref line,
            connectionAngle, true);
    }

    /// <summary>
    ///     test CompositeCurve
    /// </summary>
    /// <param name="curves">base curve array</param>
    /// <param name="curvesAngles">curve angle array</param>
    /// <param name="curvesFlips">curver flip array</param>
    /// <param name="offset">offset</param>
    /// <param name="startPosition">start position</param>
    /// <param name="initialPoint">segment init position</param>
    /// <param name="connectionAngle">connect angle</param>
    /// <param name="flipped">is flipped</param>
    private static void CheckCompositeCurveWithSegment(RailroadSegmentBaseCurve[] curves, float[] curvesAngles,
        bool[] curvesFlips, float offset, ref Vector3 startPosition, ref Vector3 initialPoint, float connectionAngle,
        bool flipped)
    {
        // Built on the caller's curve objects, so segmentCurve[i] and curves[i] are the same
        // instances, as asserted in the loop.
        var segmentCurve = new RailroadSegmentCompositeCurve(curves, curvesAngles, curvesFlips);
        // isolated copy of curves for the segment
        var isolatedCurve = new RailroadSegmentCompositeCurve((RailroadSegmentBaseCurve[]) curves.Clone(), curvesAngles,
            curvesFlips);

        // Segment with the same connection angle and flip as the directly initialised composite,
        // so their directions and lengths can be compared.
        var segment = new RailroadSegment(connectionAngle, isolatedCurve, flipped, new Color(),
            ERailroadSegmentKind.Straight, 120f);

        var direction = RailroadSegment.DefaultBaseLineDirection;
        // Places the segment's start at initialPoint, facing the default direction.
        segment.InitWithStartPointAndDirection(ref initialPoint, ref direction);

        // One next path per subcurve, with path 0 selected by default.
        Assert.AreEqual(segment.NextPathsCount, segmentCurve.CurvesCount);
        Assert.AreEqual(segment.NextPathIndex, 0);
        Assert.AreEqual(segmentCurve.CurvesCount, curves.Length);

        var count = segmentCurve.CurvesCount;
        Assert.AreEqual(segmentCurve.Type, ERailroadSegmentCurveType.Composite);

        // Initialised with the same point, angle and flip as the segment, so both must report
        // matching directions.
        segmentCurve.Init(ref initialPoint, connectionAngle, flipped);

        // The composite's own direction is that of its first subcurve, path 0.
        Assert.IsTrue(
            Mathf.Approximately(
                (segmentCurve.BaseLineDirection - curves[0].BaseLineDirection).magnitude,
                0));
        Assert.IsTrue(Mathf.Approximately((segmentCurve.BaseLineDirection - segment.Direction).magnitude, 0));
        Assert.IsTrue(
            Mathf.Approximately((segmentCurve.BaseLineDirection - segment.GetDirection(0)).magnitude, 0));
        Assert.IsTrue(Mathf.Approximately(segment.Length, segmentCurve.Length));

        Vector3 segmentPos;
        Vector3 curvePos;
        Vector3 outPosition;

        for (var i = 0; i < count; i++)
        {
            // Selecting path i makes the segment's Direction, Length, BaseLineLength and end point
            // refer to subcurve i, as the asserts below require.
            segment.NextPathIndex = i;
            Assert.AreEqual(segmentCurve[i], curves[i]);
            Assert.AreEqual(segmentCurve.GetFlip(i), curvesFlips[i]);

            var angle = curvesAngles[i];
            Assert.AreEqual(segmentCurve.GetAngle(i), angle);

            // Path 0 starts from DefaultConstants.RailroadDirection. Every later path starts from
            // the composite's direction, which is path 0's.
            var baseLineDirection = (i == 0)
                ? DefaultConstants.RailroadDirection
                : segmentCurve.BaseLineDirection;
            // Path 0 adds the connection angle to its own angle. Later paths use only their own
            // angle, negated when the segment is flipped. Example: connection 22, angles 15 and
            // 10, flipped gives 37° and 37 − 10 = 27°.
            angle = ((i != 0) && flipped ? -1.0f : 1.0f)*curvesAngles[i] + (i == 0 ? connectionAngle : 0.0f);
            RotatedDirection(ref baseLineDirection, angle);
            Assert.IsTrue(Mathf.Approximately((baseLineDirection - segmentCurve[i].BaseLineDirection).magnitude, 0));

            var curveLength = segmentCurve[i].Length;
            // Base line length for path i, asked through the composite with the path index.
            var baseLineLength = segmentCurve.CalculateBaseLineLength(curveLength, i);

            // Expected end of path i is the start plus its direction times its base line length.
            // It is compared by magnitude only.
            var nextPosition = initialPoint + segmentCurve[i].BaseLineDirection*baseLineLength;
            Assert.IsTrue(Mathf.Approximately((segmentCurve[i].BaseLineDirection - segment.Direction).magnitude, 0));
            Assert.IsTrue(
                Mathf.Approximately((segmentCurve[i].BaseLineDirection - segment.GetDirection(i)).magnitude, 0));
            Assert.IsTrue(
                Mathf.Approximately(nextPosition.magnitude - segment.GetBaseLineEndPoint(i).magnitude, 0));
            Assert.IsTrue(Mathf.Approximately(nextPosition.magnitude - segment.BaseLineEndPoint.magnitude, 0));
            Assert.IsTrue(Mathf.Approximately(segment.Length, curveLength));
            Assert.IsTrue(Mathf.Approximately(segment.GetLength(i), curveLength));
            Assert.IsTrue(Mathf.Approximately(segment.BaseLineLength, baseLineLength));
            Assert.IsTrue(Mathf.Approximately(segment.GetBaseLineLength(i), baseLineLength));

            // Only arc subcurves have a centre to check.
            var arc = segmentCurve[i] as RailroadSegmentArcCurve;
            if (arc != null)
            {
                var arcCurve = new RailroadSegmentArcCurve(arc.Radius, arc.Angle);
                baseLineDirection = arc.BaseLineDirection;
                // The expected turn side is the subcurve's flip XOR the segment's flip, so a
                // flipped arc inside a flipped segment bends the unflipped way.
                arcCurve.Init(ref baseLineDirection, ref initialPoint, segmentCurve.GetFlip(i) ^ flipped);
                Assert.IsTrue(Mathf.Approximately((arc.Center - arcCurve.Center).magnitude, 0));
            }

            // Evaluating the composite on path i must match evaluating subcurve i on its own from
            // the same position.
            segmentCurve.Evaluate(offset, ref startPosition, out segmentPos, i);
            curves[i].Evaluate(offset, ref startPosition, out curvePos, 0);

            // Advance runs on the selected path; its result is not asserted.
            segment.Advance(offset, ref startPosition, out outPosition);

            Assert.IsTrue(Mathf.Approximately((segmentPos - curvePos).magnitude, 0));

            // A zero length must map to the same base line length through the composite as through
            // the subcurve.
            Assert.IsTrue(Mathf.Approximately(segmentCurve.CalculateBaseLineLength(0f, i),
                curves[i].CalculateBaseLineLength(0, 0)));
        }
    }

    /// <summary>
    ///     rotate direction by angle
    /// </summary>
    /// <param name="inOutdirection">direction value</param>
    /// <param name="angle">the angle to be rotated</param>
    private static void RotatedDirection(ref Vector3 inOutdirection, float angle)
    {
        // Rotates around the vertical axis in the XZ plane; y is kept and the vector is
        // renormalised. Example: (0,0,1) rotated by 90° becomes (-1,0,0).
        var dx = inOutdirection.x;
        var dz = inOutdirection.z;

        var cosineAngle = Mathf.Cos(angle*Mathf.Deg2Rad);
        var sineAngle = Mathf.Sin(angle*Mathf.Deg2Rad);

        inOutdirection.x = dx*cosineAngle - dz*sineAngle;
        inOutdirection.z = dx*sineAngle + dz*cosineAngle;

        inOutdirection.Normalize();
    }

    [Test]
    public void RailroadSegmentFlippedTest()
    {
        // Arc of radius 5 and 75°, attached at 25° and flipped.
        var arcCurve = new RailroadSegmentArcCurve(5f, 75f);
        var segment = new RailroadSegment(25f, arcCurve, true, new Color(), ERailroadSegmentKind.Straight, 120f);
        Assert.IsTrue(segment.Flipped);

        // initialization just need for correct evaluating.
        Vector3 inPosition = Vector3.zero;
        Vector3 outPosition;
        // Length 2π·5·75/360 ≈ 6.545 turns back into a 75° sweep inside CheckArcCurve, so the
        // helper rebuilds the same flipped arc.
        var curve = CheckArcCurve(ref inPosition, out outPosition, 3.5f, 25f, 5f,
            2*Mathf.PI*5*75f/360, true);

        Vector3 segmentPos;
        // Advancing the segment by 3.5 must land where the separately built flipped arc evaluated
        // to.
        segment.Advance(3.5f, ref inPosition, out segmentPos);

        Assert.IsTrue(Mathf.Approximately((outPosition - segmentPos).magnitude, 0));
    }

    /// <summary>
    ///     check arc curve : radius angle length
    /// </summary>
    /// <param name="initialPosition">initialPosition</param>
    /// <param name="outPosition"> out next position</param>
    /// <param name="offset">offset</param>
    /// <param name="connectionAngle">connect angle</param>
    /// <param name="radius">radius</param>
    /// <param name="length">length</param>
    /// <param name="flipped">whether is flipped</param>
    /// <returns>the curve</returns>
    private static RailroadSegmentBaseCurve CheckArcCurve(ref Vector3 initialPosition, out Vector3 outPosition,
        float offset, float connectionAngle, float radius, float length, bool flipped = false)
    {
        // Sweep in degrees from arc length: θ = 180·L/(π·r). For r = 1 and L = 3 that is ≈ 171.9°.
        var angle = 180f*(length/(Mathf.PI*radius));

        var curve = new RailroadSegmentArcCurve(radius, angle);

        // The same curve defaults asserted for the point and line curves must hold for arcs too.
        Assert.AreEqual(curve.Type, ERailroadSegmentCurveType.Arc);
        Assert.AreEqual(curve.Key, -1f);
        Assert.AreEqual(curve.CurvesCount, 1);
        Assert.AreEqual(curve[0], curve);
        Assert.AreEqual(curve.RetainedId, -1);
        Assert.IsTrue(curve.ViewUri == null);

        // Init sets the base line direction and centre, which the rest of this helper depends on.
        curve.Init(ref initialPosition, connectionAngle, flipped);

        Assert.IsTrue(Mathf.Approximately(radius, curve.Radius));
        Assert.IsTrue(Mathf.Approximately(length, curve.Length));
        Assert.IsTrue(Mathf.Approximately(angle, curve.Angle));

        RailroadSegmentBaseCurve baseCurve = curve;

        Assert.IsTrue(Mathf.Approximately(angle, curve.Angle));

        // Chord between the arc's ends, 2·r·sin(θ/2). Below it is asserted to equal the arc's base
        // line length.
        var chord = 2f*radius*Mathf.Sin(angle*0.5f*Mathf.Deg2Rad);

        CheckBaseLineDirection(baseCurve, connectionAngle);

        var baseLineDirection = baseCurve.BaseLineDirection;
        // When flipped, the centre is placed on the other side of the chord.
        var circleCenter1 = CalculateCirlceCenter(ref initialPosition, ref baseLineDirection, radius, chord, flipped);
        // Far end of the chord, used only to confirm the centre is one radius from it.
        var endPoint1 = initialPosition + baseLineDirection*chord;

        Assert.IsTrue(Mathf.Approximately((circleCenter1 - initialPosition).magnitude, radius));
        Assert.IsTrue(Mathf.Approximately((circleCenter1 - endPoint1).magnitude, radius));

        // The offset is measured along the arc from initialPosition.
        baseCurve.Evaluate(offset, ref initialPosition, out outPosition, 0);

        // Center must match the centre computed independently above.
        Assert.IsTrue(Mathf.Approximately((circleCenter1 - curve.Center).magnitude, 0f));

        // Angle swept by walking offset along the arc. For r = 1 and offset 2 that is ≈ 114.6°.
        var evalAngle = 180f*(offset/(Mathf.PI*radius));
        // Unit radial vector from the centre to the start point; rotating it about the centre
        // traces the arc.
        var dir = (initialPosition - circleCenter1).normalized;
        var dirX = dir.x;
        var dirZ = dir.z;
        var cosAngle = Mathf.Cos(evalAngle*Mathf.Deg2Rad);
        // Flipping negates the sine, so the sweep goes the other way around the centre.
        var sinAngle = (flipped ? -1.0f : 1.0f)*Mathf.Sin(evalAngle*Mathf.Deg2Rad);

        dir.x = dirX*cosAngle - dirZ*sinAngle;
        dir.z = dirX*sinAngle + dirZ*cosAngle;
        dir.Normalize();

        // The expected point is the centre plus the rotated radial vector times the radius.
        var positionEvaluated = circleCenter1 + dir*radius;

        Assert.IsTrue((outPosition - positionEvaluated).magnitude < Delta);

        // the distance between center and positionEvaluated equals radius
        Assert.IsTrue(Mathf.Approximately((positionEvaluated - circleCenter1).magnitude, radius));

        // An arc's base line is its chord, not its arc length.
        var baseLineLength = baseCurve.CalculateBaseLineLength(length, 0);

        Assert.IsTrue(Mathf.Approximately(chord, baseLineLength));

        return baseCurve;
    }

    /// <summary>
    ///     circle position and angle in polar coordinates
    /// </summary>
    /// <param name="circlePoint">point on the circle</param>
    /// <param name="circleCenter">the center of the circle</param>
    /// <param name="radius">radius</param>
    /// <param name="positionAngleX">position angle X </param>
    /// <param name="positionAngleY">position angle Y</param>
    private static void CirclePositionAngle(ref Vector3 circlePoint, ref Vector3 circleCenter, float radius,
        out float positionAngleX, out float positionAngleY)
    {
        // Acos gives an angle in [0°, 180°] from the x offset, and Asin gives one in [-90°, 90°]
        // from the z offset. An offset larger than the radius gives NaN.
        positionAngleX = Mathf.Acos((circlePoint.x - circleCenter.x)/radius)*Mathf.Rad2Deg;
        positionAngleY = (float) (Mathf.Asin((circlePoint.z - circleCenter.z)/radius)*Mathf.Rad2Deg);
    }

    /// <summary>
    ///     calculate circle center
    /// </summary>
    /// <param name="circlePoint">point on the circle</param>
    /// <param name="baseLineDirection">direction</param>
    /// <param name="radius">radius</param>
    /// <param name="chordLength">chord length</param>
    /// <param name="flipped">whether the curve is flipped</param>
    /// <param name="greaterAngle">whether to use the supplementary angle</param>
    /// <returns>the circle center</returns>
    private static Vector3 CalculateCirlceCenter(ref Vector3 circlePoint, ref Vector3 baseLineDirection, float radius,
        float chordLength, bool flipped, bool greaterAngle = false)
    {
        // The chord and the radius to the centre meet at angle α with cos α = (chord/2)/r.
        // Flipping takes the centre to the other side. A chord longer than 2·r gives NaN.
        var angle = (flipped ? -1.0f : 1.0f)*Mathf.Acos((chordLength*0.5f)/radius);
        if (greaterAngle)
        {
            // From the chord's far end, still facing along the chord, the centre lies at π − α
            // instead.
            angle = Mathf.PI - angle;
        }

        var direction = baseLineDirection;
        var dx = direction.x;
        var dz = direction.z;

        // rotation the direction by angle
        var cosAngle = Mathf.Cos(angle);
        var sinAngle = Mathf.Sin(angle);
        direction.x = dx*cosAngle - dz*sinAngle;
        direction.z = dx*sinAngle + dz*cosAngle;
        direction.Normalize();

        // The centre is one radius out along the rotated direction.
        return circlePoint + direction*radius;
    }

    /// <summary>
    ///     test advance with line
    /// </summary>
    [Test]
    public void RailroadSegmentLineAdvanceTest()
    {
        RailroadSegmentBaseCurve curve = new RailroadSegmentLineCurve(10);

        // Line segment attached at 10°, advanced without being added to a railroad.
        var segment = new RailroadSegment(10, curve, false, new Color(), ERailroadSegmentKind.Straight, 120f);
        Assert.AreEqual(segment.Length, curve.Length);

        var position = new Vector3(1f, 0.5f, 2f);
        Vector3 pos;
        segment.Advance(2, ref position, out pos);

        curve = new RailroadSegmentLineCurve(10);
        Vector3 curvePos;
        var segmentStartPosition = segment.BaseLineStartPoint;

        // A separate line is initialised at the segment's start with the same 10°, to serve as the
        // reference.
        curve.Init(ref segmentStartPosition, 10, false);

        var direction1 = segment.Direction;
        var direction2 = curve.BaseLineDirection;

        var dotsum1 = direction1.x*direction2.x + direction1.y*direction2.y + direction1.z*direction2.z;

        // The segment's direction must match the reference line's direction.
        Assert.IsTrue(Mathf.Approximately(dotsum1, 1)); // test advance direction x y z.

        // Advancing the segment by 2 must equal evaluating the reference line by 2 from the same
        // position.
        curve.Evaluate(2, ref position, out curvePos, 0);
        Assert.IsTrue(Mathf.Approximately((curvePos - pos).magnitude, 0)); // test base line end point
    }

    [Test]
    public void RailroadSegmentArcAdvanceTest()
    {
        var radius = 5f;
        var lineLength = 12;
        // Sweep angle from arc length: 12 / 5 = 2.4 rad ≈ 137.5°.
        var angle = lineLength/radius*Mathf.Rad2Deg;
        RailroadSegmentBaseCurve arcCurve = new RailroadSegmentArcCurve(radius, angle);
        // Converting back gives r·θ = 12, confirming the conversion.
        Assert.IsTrue(Mathf.Approximately(lineLength, radius*angle/Mathf.Rad2Deg));

        // Arc segment attached at 120°.
        var arcSegment = new RailroadSegment(120f, arcCurve, false, new Color(), ERailroadSegmentKind.Straight, 120f);
        Assert.AreEqual(arcCurve.Length, arcSegment.Length);

        var position = new Vector3(1, 0.5f, 2f);
        Vector3 arcAdvancePos;
        var offset = 2;
        arcSegment.Advance(offset, ref position, out arcAdvancePos);

        arcCurve = new RailroadSegmentArcCurve(radius, angle);
        Vector3 arcCurvePos;
        var segmentStartPosition = arcSegment.BaseLineStartPoint;

        // Reference arc initialised at the segment's start with the same 120°.
        arcCurve.Init(ref segmentStartPosition, 120, false);

        var direction1 = arcSegment.Direction;
        var direction2 = arcCurve.BaseLineDirection;

        {
            var dotsum1 = direction1.x*direction2.x + direction1.y*direction2.y + direction1.z*direction2.z;
            // The directions must match before the positions are compared.
            Assert.IsTrue(Mathf.Approximately(dotsum1, 1)); // test advance direction x y z.
            arcCurve.Evaluate(offset, ref position, out arcCurvePos, 0);
            // Segment Advance and reference Evaluate by the same offset must give the same point.
            Assert.IsTrue(Mathf.Approximately((arcCurvePos - arcAdvancePos).magnitude, 0));
        }
    }

    /// <summary>
    ///     test advance with point
    /// </summary>
    [Test]
    public void RailroadSegmentPointAdvanceTest()
    {
        // Line segment at 10°, used as the predecessor of the point segment.
        RailroadSegmentBaseCurve curve = new RailroadSegmentLineCurve(10);

        var segment1 = new RailroadSegment(10, curve, false, new Color(), ERailroadSegmentKind.Straight, 120f);

        curve = new RailroadSegmentPointCurve(10);

        // Point-curve segment at 15°.
        var segment2 = new RailroadSegment(15, curve, false, new Color(), ERailroadSegmentKind.Straight, 120f);

        // Init is not called on the curve here; the check expects its direction already to reflect
        // the segment's 15° connection angle.
        CheckBaseLineDirection(curve, 15);

        // Linking after segment1's path 0 sets segment2's position and direction relative to
        // segment1.
        segment2.SetPrevious(segment1, 0);

        // The signed angle between the two directions must equal segment2's connection angle, as
        // in AddSegmentTest.
        var cross = Vector3.Cross(segment2.Direction, segment1.Direction);

        Assert.IsTrue(
            (Mathf.Abs(Mathf.Sign(cross.y)*Vector3.Angle(segment2.Direction, segment1.Direction) -
                segment2.ConnectionAngle) < Delta));

        curve = new RailroadSegmentArcCurve(5f, 120f);
        var segment3 = new RailroadSegment(35, curve, false, new Color(), ERailroadSegmentKind.Straight, 120f);

        // A 120° arc of radius 5 is linked after the point segment.
        segment3.SetPrevious(segment2, 0);

        Assert.AreEqual(segment2.BaseLineStartPoint, segment1.BaseLineEndPoint);
        // A point segment has a zero-length base line, so its start and end coincide. The next
        // segment therefore starts exactly at segment1's end.
        Assert.AreEqual(segment2.BaseLineStartPoint, segment2.BaseLineEndPoint);
        Assert.AreEqual(segment3.BaseLineStartPoint, segment2.BaseLineEndPoint);

        var position = new Vector3(-1, 23.5f, -2f);
        Vector3 advPosition;
        // Even an offset of 212 leaves a point curve at its input position.
        var offset = 212;
        segment2.Advance(offset, ref position, out advPosition);
        Assert.AreEqual(position, advPosition); // point curve advance position should equal input position
    }

    [Test]
    public void RailroadSegmentCompositeAdvanceTest()
    {
        // Composite of a length-10 line and a 65° arc of radius 5.
        var arcCurve = new RailroadSegmentArcCurve(5f, 65f);
        var lineCurve = new RailroadSegmentLineCurve(10f);
        var curves = new[] {lineCurve, arcCurve as RailroadSegmentBaseCurve};
        var curvesAngles = new[] {15f, 10f};
        var curvesFlips = new bool[2];

        var compositeCurve = new RailroadSegmentCompositeCurve(curves, curvesAngles, curvesFlips);
        // Connection angle of the whole composite segment.
        var initAngle = 22;
        var compositeSegment = new RailroadSegment(initAngle, compositeCurve, false, new Color(),
            ERailroadSegmentKind.Straight, 120f);

        // Path 0, the line, is selected by default.
        Assert.AreEqual(compositeSegment.NextPathIndex, 0);

        var position = new Vector3(2, 0.5f, 10);
        Vector3 advPosition;
        float offset = 5;
        // Advancing on path 0 must match a plain segment built from the line subcurve alone.
        compositeSegment.Advance(offset, ref position, out advPosition);

        var isolatedCurve = (RailroadSegmentBaseCurve[]) curves.Clone();

        Vector3 isolatedAdvPosition;

        // The equivalent plain segment turns 22 + 15 = 37°.
        var segmentInitAngle = initAngle + curvesAngles[0];
        var isolatedSegment = new RailroadSegment(segmentInitAngle, isolatedCurve[0], false, new Color(),
            ERailroadSegmentKind.Straight, 120f);
        isolatedSegment.Advance(offset, ref position, out isolatedAdvPosition);

        Assert.IsTrue(Mathf.Approximately((advPosition - isolatedAdvPosition).magnitude, 0));

        // Switching to path 1 makes Advance follow the arc subcurve.
        compositeSegment.NextPathIndex = 1;

        position = new Vector3(-3, -5.5f, 3.75f);
        offset = 4.18f;
        compositeSegment.Advance(offset, ref position, out advPosition);

        // The arc path adds its own 10°, giving 47° for the equivalent plain segment.
        segmentInitAngle += curvesAngles[1];
        isolatedSegment = new RailroadSegment(segmentInitAngle, isolatedCurve[1], false, new Color(),
            ERailroadSegmentKind.Straight, 120f);
        isolatedSegment.Advance(offset, ref position, out isolatedAdvPosition);

        // This check uses a tighter tolerance, 0.000001, than Delta.
        Assert.IsTrue((advPosition - isolatedAdvPosition).magnitude < 0.000001f);
    }
}
