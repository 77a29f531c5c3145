/*
 * Keeps a RailroadSegment built from the holder's curve context and rebuilds it only when that
 * curve type's inputs change. CheckAndCreateSegment dispatches on the context's curve type, writes
 * the connection angle and flip into the context, builds the curve through
 * RailroadSegmentCurveFactory and reports whether the segment was replaced. OnDrawGizmos draws the
 * current segment at the holder's position.
 */
using UnityEngine;

#region Distanced
#endregion

public class RailroadCurveContextHolder : BaseHolder<RailroadCurveContext> 
{
	private RailroadSegment _segment;

	/// <summary>
	/// Length, radius and sector angle from the last build; they start at 0, so the first check
	/// rebuilds when the data differs from 0 or the angle, flip or force flag requires it.
	/// </summary>
	private float _previousLength = 0;
	private float _previousRadius = 0;
	private float _previousSector = 0;

	public GameObject PrimaryCurveObject { get { return _primaryCurveObject; } set { _primaryCurveObject = value; } }
	public GameObject SecondaryCurveObject { get { return _secondaryCurveObject; } set { _secondaryCurveObject = value; } }

	public string PrimaryCurveObjectUri { get { return _primaryCurveObjectUri; } set { _primaryCurveObjectUri = value; } }
	public string SecondaryCurveObjectUri { get { return _secondaryCurveObjectUri; } set { _secondaryCurveObjectUri = value; } }

	[SerializeField] GameObject _primaryCurveObject;
	[NonLocalizable]
	[SerializeField] string _primaryCurveObjectUri;

	[SerializeField] GameObject _secondaryCurveObject;
	[NonLocalizable]
	[SerializeField] string _secondaryCurveObjectUri;

	public RailroadSegment Segment { get { return _segment; } }

	/// <summary>
	/// Returns true when _segment was replaced. Composite curves rebuild on every call that has
	/// valid data, and point curves only when no point segment exists yet. Any other curve type
	/// returns false.
	/// </summary>
	public bool CheckAndCreateSegment(float connectionAngle, bool flipped, bool forceUpdate = false)
	{
		var NeedUpdate = false;

		if (context.CurveType == ERailroadSegmentCurveType.Line)
		{
			NeedUpdate = CheckAndCreateLineSegment(connectionAngle, flipped, forceUpdate);
		}
		else if (context.CurveType == ERailroadSegmentCurveType.Arc)
		{
			NeedUpdate = CheckAndCreateArcSegment(connectionAngle, flipped, forceUpdate);
		}
		else if (context.CurveType == ERailroadSegmentCurveType.Point)
		{
			if (_segment == null || _segment.Curve.Type != ERailroadSegmentCurveType.Point)
			{
				// A point segment has no angle or flip, so it is built once and kept.
				_segment = new RailroadSegment(0, new RailroadSegmentPointCurve(0), false,  new Color(), ERailroadSegmentKind.Straight, 120/*default limit speed*/);
				NeedUpdate = true;
			}
		}
		else if (context.CurveType == ERailroadSegmentCurveType.Composite)
		{
			// Needs at least two curve entries whose first two are non-null with valid types;
			// otherwise only a warning is logged and the old segment stays.
			if (context.CurvesData != null && context.CurvesData.Length > 1 && context.CurvesData[0] != null && context.CurvesData[0].CurveType != ERailroadSegmentCurveType.Invalid && context.CurvesData[1] != null && context.CurvesData[1].CurveType != ERailroadSegmentCurveType.Invalid)
			{
				context.Flipped = flipped;
				context.ConnectionAngle = connectionAngle;
				var Curve = RailroadSegmentCurveFactory.Create(context);

				_segment = new RailroadSegment(connectionAngle, Curve, flipped, new Color(), ERailroadSegmentKind.Straight, 120);
				NeedUpdate = true;
			}
			else
			{
				Debug.LogWarning("Composite curve is not set up correctly...");
			}
		}

		return NeedUpdate;
	}

	private bool CheckAndCreateLineSegment(float connectionAngle, bool flipped, bool forceUpdate)
	{
		// CurvesData must have at least one entry.
		var CurveData = context.CurvesData[0];

		// Angle and flip are compared with the values stored in the curve data, which are written
		// back below. A repeat call with the same arguments returns false: a length-10 line built
		// once is not rebuilt, while changing the length to 12 rebuilds it.
		if (!Mathf.Approximately(_previousLength, CurveData.Length) || !Mathf.Approximately(connectionAngle, CurveData.ConnectionAngle) || flipped != CurveData.Flipped || forceUpdate)
		{
			_previousLength = CurveData.Length;

			context.Flipped = CurveData.Flipped = flipped;
			CurveData.ConnectionAngle = connectionAngle;

			var Curve = RailroadSegmentCurveFactory.Create(context);

			_segment = new RailroadSegment(connectionAngle, Curve, flipped, new Color(), ERailroadSegmentKind.Straight, 120);
			return true;
		}

		return false;
	}

	private bool CheckAndCreateArcSegment(float connectionAngle, bool flipped, bool forceUpdate)
	{
		var CurveData = context.CurvesData[0];

		// Same scheme as the line case, but it watches sector angle and radius instead of length.
		if (!Mathf.Approximately(_previousSector, CurveData.SectorAngle) || !Mathf.Approximately(_previousRadius, CurveData.Radius) || 
			!Mathf.Approximately(connectionAngle, CurveData.ConnectionAngle) || flipped != CurveData.Flipped || forceUpdate)
		{
			_previousSector = CurveData.SectorAngle;
			_previousRadius = CurveData.Radius;

			context.Flipped = CurveData.Flipped = flipped;
			CurveData.ConnectionAngle = connectionAngle;

			var Curve = RailroadSegmentCurveFactory.Create(context);

			_segment = new RailroadSegment(connectionAngle, Curve, flipped, new Color(), ERailroadSegmentKind.Straight, 120);
			return true;
		}

		return false;
	}

	public void OnDrawGizmos()
	{
		var Offset = transform.position;

		RailroadSegmentGizmosDrawer.DrawRailroadSegmentGizmos(_segment, ref Offset);
	}
}
