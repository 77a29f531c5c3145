/*
 * Static helpers that connect railroad geometry to views, movables and triggers. One retains a
 * pooled curve view for each segment. Others place a temporary test movable on the landscape's
 * railroad at an offset and read back its world position and direction. The
 * GetCurveMarkupLinesDirection overloads give the direction vectors that orient markup lines and
 * triggers at the ends of a segment's curve.
 */
using UnityEngine;

public static class RailroadHelper {
    public static void InitRailroadSegmentCurveViews(Railroad railroad, Transform parent, RailroadSegmentCurveViewsPool viewsPool, bool activate = true) {
        if (railroad == null) {
            return;
        }
        // On a looped railroad the last segment is skipped.
        int iCount = railroad.Looped ? railroad.Count - 1 : railroad.Count;
        // One data object is reused for every segment; only its segment field changes per pass, so
        // each Retain gets the same parent and activate values.
        RailroadViewsPoolData poolData = new RailroadViewsPoolData {
            parent = parent,
            activate = activate
        };
        for (int i = 0; i < iCount; ++i) {
            RailroadSegment rs = poolData.segment = railroad[i];
            viewsPool.Retain(rs.Curve, poolData);
        }
    }

    public static void GetRailroadTransform(float offset, out Vector3 position, out Vector3 direction, bool locomotiveRelative = true, float length = 5) {
        RailroadMovableTestObject colliderMovable = GetRailroadTransformObj(offset, out position, out direction, locomotiveRelative, length);
        if (colliderMovable != null) {
            // The test object is released at once, so callers only receive the position and
            // direction.
            colliderMovable.Release();
        }
    }

    public static RailroadMovableTestObject GetRailroadTransformObj(float offset, out Vector3 position, out Vector3 direction, bool locomotiveRelative = true, float length = 5) {
        if (Landscape.instance != null) {
            Railroad railroad = Landscape.instance.Railroad;
            Carriage carriage = Train.userTrain != null ? Train.userTrain.Locomotive : null;
            if (railroad != null && carriage != null) {
                RailroadMovableTestObject tObj = RailroadMovableTestObject.Instantiate(length);
                if (locomotiveRelative) {
                    // With locomotiveRelative the offset is measured from the user train's
                    // locomotive; otherwise Advance measures it from the railroad's start.
                    railroad.InitMovableObjectRelativeTo(tObj, carriage, offset);
                }
                else {
                    railroad.Advance(offset, tObj, false, true);
                }
                RailroadMovementData moveData = tObj.Data;
                // RailroadPosition is relative to the railroad, so adding railroad.Position gives
                // a world position.
                position = moveData.RailroadPosition + railroad.Position;
                direction = tObj.Direction;
                return tObj;
            }
        }
        // With no landscape, railroad or locomotive the outputs are zero vectors and no object is
        // returned.
        position = Vector3.zero;
        direction = Vector3.zero;
        return null;
    }

    /// <summary>
    /// Unlike GetRailroadTransformObj this needs Landscape.instance and its Railroad to exist,
    /// always measures from the railroad start, and returns the object unreleased.
    /// </summary>
    public static RailroadMovableTestObject GetRailroadTransformEx(float offset, out Vector3 position, out Vector3 direction, float length = 5) {
        Railroad railroad = Landscape.instance.Railroad;
        RailroadMovableTestObject tObj = RailroadMovableTestObject.Instantiate(length);
        railroad.Advance(offset, tObj, false, true);
        RailroadMovementData moveData = tObj.Data;
        position = moveData.RailroadPosition + railroad.Position;
        direction = tObj.Direction;

        return tObj;
    }

    public static void GetCurveMarkupLinesDirection(RailroadSegmentContext segmentContext, int curveIndex, out Vector3 start, out Vector3 end) {
        // A temporary segment is built from the context's curve data and also stored into
        // segmentContext.segment, which the caller sees afterwards.
        RailroadSegmentBaseCurve curve = RailroadSegmentCurveFactory.Create(segmentContext.RailroadCurveContext, -1, true);
        bool flipped = segmentContext.flipped;
        RailroadSegment segment = segmentContext.segment = new RailroadSegment(segmentContext.connectionAngle, curve, segmentContext.flipped, Color.clear);
        ERailroadSegmentCurveType rct = GetCurveMarkupLinesDirection(segment, curveIndex, out start, out end);
        // For flipped segments arc results are negated, while line results are kept as they are.
        if (flipped) {
            if (rct != ERailroadSegmentCurveType.Line) {
                start.Set(-start.x, -start.y, -start.z);
                end.Set(-end.x, -end.y, -end.z);
            }
        }
    }

    public static ERailroadSegmentCurveType GetCurveMarkupLinesDirection(RailroadSegment segment, int curveIndex, out Vector3 start, out Vector3 end) {
        RailroadSegmentBaseCurve curve = segment.Curve[curveIndex];
        if (curve.Type == ERailroadSegmentCurveType.Arc) {
            Vector3 startPoint = segment.BaseLineStartPoint;
            Vector3 endPoint = segment.GetBaseLineEndPoint(curveIndex);
            RailroadSegmentArcCurve arcCurve = (RailroadSegmentArcCurve)curve;
            Vector3 center = arcCurve.Center;
            // For an arc, both outputs are unit vectors pointing from each end point toward the
            // arc's centre.
            start = (center - startPoint).normalized;
            end = (center - endPoint).normalized;
            return ERailroadSegmentCurveType.Arc;
        }
        if (curve.Type == ERailroadSegmentCurveType.Line) {
            Vector3 direction = curve.BaseLineDirection;
            // For a line, the direction is turned a quarter turn about Y, (x, y, z) to (-z, y, x),
            // so (0, 0, 1) becomes (-1, 0, 0); both ends share it.
            direction.Set(-direction.z, direction.y, direction.x);
            start = end = direction;
            return ERailroadSegmentCurveType.Line;
        }
        // Any other curve type yields zero vectors and None.
        start = Vector3.zero;
        end = Vector3.zero;
        return ERailroadSegmentCurveType.None;
    }
}
