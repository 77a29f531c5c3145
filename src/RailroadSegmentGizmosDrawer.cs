/*
 * Draws editor gizmos for every path of a railroad segment. EvaluateCurve samples one path in
 * 0.1-unit steps into the shared static _points list, then DrawPointsAndCurve draws the straight
 * base line, the sampled curve, marker lines through the ends and spheres at both ends. Because
 * both methods share _points, each draw must follow its own evaluation.
 */
using System.Collections.Generic;
using UnityEngine;

public static class RailroadSegmentGizmosDrawer {
	private const float Increment = 0.1f;
	private const float Offset = 35f;

	/// <summary>
	/// Reused across calls and cleared at the start of every evaluation.
	/// </summary>
	private static List<Vector3> _points = new List<Vector3>();

	private static void EvaluateCurve(RailroadSegment segment, bool relativeSegments, int pathIndex) {
		if (segment != null) {
			// The segment's path is switched temporarily and restored at the end, so the caller's
			// NextPathIndex is unchanged.
			int prevIndex = segment.NextPathIndex;
			segment.NextPathIndex = pathIndex;
			float dist = 0;
			float lineLength = segment.Length;
			_points.Clear();
			Vector3 prevPoint;

			// Relative segments start sampling at the base line start; otherwise at the origin.
			Vector3 previous = relativeSegments ? segment.BaseLineStartPoint : Vector3.zero;
			segment.Advance(0, ref previous, out prevPoint);
			_points.Add(prevPoint);
			float resultIncrement = Increment;
			while (dist < lineLength) {
				// The last step is shortened so sampling ends exactly at the length; a length of
				// 0.25 gives steps 0.1, 0.1 and 0.05, four points in all.
				if (dist + Increment > lineLength) {
					resultIncrement = lineLength - dist;
				}
				segment.Advance(resultIncrement, ref previous, out prevPoint);
				_points.Add(prevPoint);
				previous = prevPoint;
				dist += resultIncrement;
			}
			segment.NextPathIndex = prevIndex;
		}
    }

    private static void DrawPointsAndCurve(List<Vector3> points, RailroadSegmentBaseCurve curve, ref Vector3 segmentStartPoint, ref Vector3 segmentEndPoint, ref Vector3 offsetPosition) {
        int count = points.Count;
        // With no points nothing is drawn.
        if (count > 0) {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(segmentStartPoint + offsetPosition, segmentEndPoint + offsetPosition);
            Gizmos.color = Color.blue;
            for (int i = 0, iCount = points.Count - 1; i < iCount; ++i) {
                Gizmos.DrawLine(points[i] + offsetPosition, points[i + 1] + offsetPosition);
            }

            RailroadSegmentArcCurve arcCurve = curve as RailroadSegmentArcCurve;
            if (arcCurve != null) {
                Gizmos.color = Color.green;
                Vector3 center = arcCurve.Center + offsetPosition;
                // For arcs, green lines run from the centre out to 35 units beyond each end point.
                Vector3 pPrevToCenter = segmentStartPoint + offsetPosition + Offset * (segmentStartPoint + offsetPosition - center).normalized;
                Gizmos.DrawLine(pPrevToCenter, center);
                Vector3 pToCenter = segmentEndPoint + offsetPosition + Offset * (segmentEndPoint + offsetPosition - center).normalized;
                Gizmos.DrawLine(pToCenter, center);
            }
            else if (curve.Type == ERailroadSegmentCurveType.Line) {
                Gizmos.color = Color.green;
                Vector3 direction = curve.BaseLineDirection;
                // For lines, the direction is turned a quarter turn about Y and a 70-unit green
                // cross line is drawn centred on each end.
                direction.Set(-direction.z, direction.y, direction.x);
                Vector3 center = segmentStartPoint + offsetPosition;
                Gizmos.DrawLine(center + direction * Offset, center - direction * Offset);
                Vector3 secondPos = segmentEndPoint + offsetPosition;
                Gizmos.DrawLine(secondPos + direction * Offset, secondPos - direction * Offset);
            }

            Gizmos.color = Color.yellow;
            // Yellow marks the start and white the end, both with radius 0.1.
            Gizmos.DrawSphere(segmentStartPoint + offsetPosition, Increment);
            Gizmos.color = Color.white;
            Gizmos.DrawSphere(segmentEndPoint + offsetPosition, Increment);
        }
    }

    public static void DrawRailroadSegmentGizmos(RailroadSegment segment, ref Vector3 offsetPosition, bool relativeSegments = false) {
        if (segment == null) {
            return;
        }
        // One evaluation and draw per next path; the start point is shared and the end point
        // depends on the path.
        for (int i = 0, iCount = segment.NextPathsCount; i < iCount; ++i) {
            EvaluateCurve(segment, relativeSegments, i);
            Vector3 startPosition = segment.BaseLineStartPoint;
            Vector3 endPosition = segment.GetBaseLineEndPoint(i);
            DrawPointsAndCurve(_points, segment.Curve[i], ref startPosition, ref endPosition, ref offsetPosition);
        }
    }
}
