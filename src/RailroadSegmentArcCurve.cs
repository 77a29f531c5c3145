/*
 * An arc of a circle used as a railroad curve: it precomputes its chord (base line) and arc length
 * from radius and sector angle, places its centre when initialised, and moves points by rotating
 * them about that centre.
 */
using System;
using UnityEngine;

public class RailroadSegmentArcCurve : RailroadSegmentBaseCurve
{
  private Vector3 _center = Vector3.zero;
  private readonly float _radius;
  private readonly float _angle;
  private readonly float _baseLineLength;
  private bool _flipped;

  public RailroadSegmentArcCurve( float radius, float sectorAngle )
      : base(ERailroadSegmentCurveType.Arc)
  {
    _radius = radius;
    _angle = sectorAngle;
    // Chord of the sector: radius 10 and 90 degrees give 2·10·sin 45° ≈ 14.14.
    _baseLineLength = 2f * _radius * Mathf.Sin( ( _angle * 0.5f * Mathf.Deg2Rad ) );
    // Arc length for the same example: π·10·90/180 ≈ 15.71.
    Length = ( Mathf.PI * radius ) * ( sectorAngle / 180f );
  }

  public float Radius { get { return _radius; } }
  public float Angle { get { return _angle; } }
  public Vector3 Center { get { return _center; } }

  public override void Evaluate( float offset, ref Vector3 position, out Vector3 newPosition, int index = 0 )
  {
    // Converts distance along the arc back to degrees, so an offset of 15.71 on radius 10 turns
    // the point by 90 degrees; flipping reverses the turning sense.
    float angle = 180f * ( offset / ( Mathf.PI * _radius ) );
    Vector3 newDirection = ( position - _center ).normalized;
    float dirX = newDirection.x;
    float dirZ = newDirection.z;

    float angleRad = angle * Mathf.Deg2Rad;

    float cosAngleRad = Mathf.Cos( angleRad );
    float sinAngleRad =  ( _flipped ? -1 : 1)  * Mathf.Sin( angleRad );

    newDirection.x =  dirX * cosAngleRad - dirZ * sinAngleRad;
    newDirection.z =  dirX * sinAngleRad + dirZ * cosAngleRad;

    newDirection.Normalize( );
    newPosition = ( _center + newDirection * _radius  );
  }

  protected override void InternalInit( ref Vector3 initialPoint, ref Vector3 baseLineDirection, bool flipped  )
  {
    _flipped = flipped;
    Vector3 newDirection = BaseLineDirection;

    // acos(half chord / radius) equals 90° minus half the sector angle, 45° for a 90° arc; the
    // centre lies at that angle off the chord direction, on the side chosen by flipped.
    float angle = ( _flipped ? -1f : 1f ) * Mathf.Acos( _baseLineLength * 0.5f / _radius );
    float dirX = newDirection.x;
    float dirZ = newDirection.z;

    float cosAngle = Mathf.Cos( angle );
    float sinAngle = Mathf.Sin( angle );

    newDirection.x = dirX * cosAngle - dirZ * sinAngle;
    newDirection.z = dirX * sinAngle + dirZ * cosAngle;

    newDirection.Normalize( );

    _center = initialPoint + newDirection * _radius;
  }

  public override float CalculateBaseLineLength( float curveLength = 0, int index = 0 )
  {
    return _baseLineLength;
  }
}
