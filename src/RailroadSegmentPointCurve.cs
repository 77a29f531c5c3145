/*
 * A zero-length curve: Length and base-line length are always 0 whatever length is passed, and
 * Evaluate leaves the position unchanged.
 */
using UnityEngine;

public class RailroadSegmentPointCurve : RailroadSegmentBaseCurve
{
  public RailroadSegmentPointCurve( float length ) : base(ERailroadSegmentCurveType.Point)
  {
    Length = 0;
  }

  public override void Evaluate( float offset, ref Vector3 position, out Vector3 newPosition, int index = 0 )
  {
    newPosition = position;
  }

  public override float CalculateBaseLineLength( float curveLength = 0f, int index = 0 )
  {
    return 0;
  }
}
