/*
 * A curve made of several branch curves sharing one start point: path i of the owning segment is
 * branch i, and Evaluate and CalculateBaseLineLength forward to the branch chosen by index. Its
 * own Length is that of branch 0.
 */
using UnityEngine;

public class RailroadSegmentCompositeCurve : RailroadSegmentBaseCurve
{
  private RailroadSegmentBaseCurve[] _curves;
  private float[] _curvesAngles;
  private bool[] _curvesFlips;


  public RailroadSegmentCompositeCurve(
    RailroadSegmentBaseCurve[] curves,
    float[] curvesAngles,
    bool[] curvesFlips )
      : base(ERailroadSegmentCurveType.Composite)
  {
    _curves = curves;
    _count = curves.Length;
    _curvesAngles = curvesAngles;
    _curvesFlips = curvesFlips;
    Length = curves[ 0 ].Length;
  }

  public override RailroadSegmentBaseCurve this[ int i ]
  {
    get { return _curves[ i ]; }
    protected set { _curves[ i ] = value; }
  }

  public float GetAngle( int i )
  {
    return _curvesAngles[ i ];
  }

  public bool GetFlip( int i )
  {
    return _curvesFlips[ i ];
  }

  public override void Evaluate( float offset, ref Vector3 position, out Vector3 newPosition, int index = 0 )
  {
    _curves[ index ].Evaluate( offset, ref position, out newPosition );
  }

  public override float CalculateBaseLineLength( float curveLength = 0f, int index = 0 )
  {
    return _curves[ index ].CalculateBaseLineLength( curveLength );
  }

  protected override void InternalInit( ref Vector3 initialPoint, ref Vector3 baseLineDirection, bool flipped )
  {
    for ( int i = 0; i < _count; ++i )
    {
      // Reads _baseLineDirection on each pass; after pass 0 it holds branch 0's direction, so
      // later branches are rotated relative to branch 0 rather than to the incoming direction.
      Vector3 newDirection = _baseLineDirection;
      float dirX = newDirection.x;
      float dirZ = newDirection.z;

      // When flipped, branches after the first turn the other way; branch 0 keeps its angle.
      float optionalAngle = i != 0 && flipped ? -_curvesAngles[ i ] : _curvesAngles[ i ];
      float angleRad = optionalAngle * Mathf.Deg2Rad;

      float cosAngleRad = Mathf.Cos( angleRad );
      float sinAngleRad = Mathf.Sin( angleRad );

      newDirection.x = dirX * cosAngleRad - dirZ * sinAngleRad;
      newDirection.z = dirX * sinAngleRad + dirZ * cosAngleRad;

      newDirection.Normalize( );

      RailroadSegmentBaseCurve curve = _curves[ i ];
      // A branch's own flip is inverted when the whole composite is flipped.
      curve.Init( ref newDirection, ref initialPoint, _curvesFlips[ i ] ^ flipped );

      if ( i == 0 )
        _baseLineDirection = curve.BaseLineDirection;
    }
  }
 
}
