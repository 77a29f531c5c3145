/*
 * A straight curve: points advance along the base-line direction, and its base-line length equals
 * the curve length passed in.
 */
using UnityEngine;

public class RailroadSegmentLineCurve : RailroadSegmentBaseCurve
{
  public RailroadSegmentLineCurve( float length ) : base(ERailroadSegmentCurveType.Line)
  {
    Length = length;
  }

  public override void Evaluate( float offset, ref Vector3 position, out Vector3 newPosition, int index = 0 )
  {
    newPosition = position + BaseLineDirection * offset;
  }

  public override float CalculateBaseLineLength( float curveLength = 0, int index = 0 )
  {
    return curveLength;
  }
}
