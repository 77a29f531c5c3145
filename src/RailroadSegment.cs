/*
 * A railroad segment places its curve in the world and links to neighbouring segments. Each exit
 * path of the curve has its own slot in the per-path arrays (next segment, base-line end point,
 * direction, lengths), and the current path index picks which slot the single-value properties
 * return. InitSegmentPoints does the placement: it rotates the incoming direction by
 * ConnectionAngle, lets the curve initialise itself from the start point, then records each path's
 * end point and direction. SetPrevious chains segments by starting this one at a chosen end point
 * and direction of the previous one, so segments must be placed in link order.
 */
using System;
using UnityEngine;

public class RailroadSegment
{
  public const float DefaultSpeedLimit = 120f;
  public const ERailroadSegmentKind DefaultKind = ERailroadSegmentKind.Straight;
  public static readonly Vector3 DefaultBaseLineDirection = new Vector3( 1f, 0f, 0f );
  public static readonly Color DefaultEnvironmentColor = Color.white;

  private const float DefaultBaseLineLength = 1f;
  private readonly bool _flipped;
  private readonly int _nextPathsCount;
  /// <summary>
  /// All per-path arrays below are sized to the curve's CurvesCount and share one index, path i of
  /// the curve.
  /// </summary>
  private readonly RailroadSegment[] _nextSegment;
  private readonly Vector3[] _baseLineEndPoint;
  private readonly Vector3[] _direction;
  private readonly float[] _baseLineLength;
  private readonly float[] _length;

  /// <summary>
  /// Selects the path returned by Direction, BaseLineEndPoint, Next, Length and BaseLineLength;
  /// starts at 0 and is not range-checked against _nextPathsCount.
  /// </summary>
  private int _currentNextPath;
  private Color _environmentColor = DefaultEnvironmentColor;
  private Vector3 _baseLineStartPoint;
  private RailroadSegment _previous;

  //================================================================================================================================
  public RailroadSegment(
    float connecitonAngle,
    RailroadSegmentBaseCurve curve,
    bool flipped = false,
    Color environmentColor = default( Color ),
    ERailroadSegmentKind kind = ERailroadSegmentKind.Straight,
    float speedLimit = DefaultSpeedLimit )
  {
    Id = -1;
    _nextPathsCount = curve.CurvesCount;
    _nextSegment = new RailroadSegment[ _nextPathsCount ];
    _baseLineEndPoint = new Vector3[ _nextPathsCount ];
    _baseLineLength = new float[ _nextPathsCount ];
    _length = new float[ _nextPathsCount ];
    _direction = new Vector3[ _nextPathsCount ];

    _flipped = flipped;
    EnvironmentColor = environmentColor;
    Kind = kind;
    SpeedLimit = speedLimit;
    Curve = curve;
    ConnectionAngle = connecitonAngle;

    Vector3 startPoint;
    Vector3 previousDirection;
    UnityEngine.Vector3 position;

    // Placement starts at the origin heading along +x; SetPrevious or
    // InitWithStartPointAndDirection place the segment again later.
    _direction[ 0 ] = previousDirection = DefaultBaseLineDirection;
    Position = position = UnityEngine.Vector3.zero;
    BaseLineStartPoint = startPoint = Vector3.zero;
    
    InitSegmentPoints( ref startPoint, ref previousDirection );
  }

  //================================================================================================================================
  // properties:
  public Color EnvironmentColor
  {
    get { return _environmentColor; }
    protected set { _environmentColor = value; }
  }

  public int NextPathsCount
  {
    get { return _nextPathsCount; }
  }

  public Vector3 Position { get; private set; }

  public Vector3 Direction
  {
    get { return _direction[ _currentNextPath ]; }
  }

  public Quaternion Rotation { get; private set; }

  public Vector3 BaseLineStartPoint
  {
    get { return _baseLineStartPoint; }
    private set { _baseLineStartPoint = value; }
  }

  public Vector3 BaseLineEndPoint
  {
    get { return _baseLineEndPoint[ _currentNextPath ]; }
    set { _baseLineEndPoint[ _currentNextPath ] = value; }
  }

  public float ConnectionAngle { get; set; }

  public bool Flipped { get { return _flipped; } }

  public int PreviousPathIndex { get; set; }
  public int NextPathIndex { get { return _currentNextPath; } set { _currentNextPath = value; } }

  public RailroadSegment Previous { get { return _previous; } }

  public RailroadSegment Next { get { return _nextSegment[ _currentNextPath ]; } }

  /// <summary>
  /// Always reads path 1, so it only works for curves with at least two paths, such as a composite.
  /// </summary>
  public RailroadSegment OtherNext { get { return _nextSegment[ 1 ]; } }

  public float Length
  {
    get { return _length[ _currentNextPath ]; }
  }

  public float BaseLineLength
  {
    get { return _baseLineLength[ _currentNextPath ]; }
  }

  public ERailroadSegmentKind Kind { get; private set; }

  public float SpeedLimit { get; private set; }

  public int Id { get; set; }
  public int OriginId { get; set; }

  public RailroadSegmentBaseCurve Curve { get; protected set; }

  //================================================================================================================================
  // public methods:
  public void Advance( float offset, ref Vector3 initialPosition, out Vector3 newPosition )
  {
    // Moves a point along the selected path by offset; whether it moves straight, around an arc or
    // not at all depends on the curve type.
    Curve.Evaluate(  offset, ref initialPosition, out newPosition, _currentNextPath  );
  }

  //================================================================================================================================
  public void SetNext( RailroadSegment next, int index )
  {
    _nextSegment[ index ] = next;
  }

  //================================================================================================================================
  public void SetPrevious( RailroadSegment previous, int index )
  {
    // The index picks which exit of the previous segment this one attaches to: that exit's end
    // point becomes this segment's start and its direction the incoming direction.
    PreviousPathIndex = index;
    Vector3 startPoint = BaseLineStartPoint = previous.GetBaseLineEndPoint( index );
    Vector3 previousDirection = previous.GetDirection( index );
    InitSegmentPoints( ref startPoint, ref previousDirection );

    _previous = previous;
  }

  //================================================================================================================================
  public void InitWithStartPointAndDirection( ref Vector3 startPoint, ref Vector3 direction )
  {
    BaseLineStartPoint = startPoint;
    InitSegmentPoints( ref startPoint, ref direction );
  }

  //================================================================================================================================
  public RailroadSegment GetNext( int index )
  {
    return _nextSegment[ index ];
  }

  //================================================================================================================================
  public Vector3 GetBaseLineEndPoint( int index )
  {
    return _baseLineEndPoint[ index ];
  }

  //================================================================================================================================
  public float GetBaseLineLength( int index )
  {
    return _baseLineLength[ index ];
  }

  //================================================================================================================================
  public float GetLength( int index )
  {
    return _length[ index ];
  }

  //================================================================================================================================
  public Vector3 GetDirection( int index )
  {
    return _direction[ index ];
  }

  //================================================================================================================================
  // private methods:
  private void InitSegmentPoints( ref Vector3 startPoint, ref Vector3 direction )
  {
    Vector3 newDirection = direction;
    float dirX = newDirection.x;
    float dirZ = newDirection.z;

    // Rotation in the x-z plane: for direction (1,0,0) and ConnectionAngle 90 the result is (cos
    // 90, 0, sin 90) = (0,0,1); the y component passes through unchanged.
    float angleRad = ConnectionAngle * Mathf.Deg2Rad;

    float cosAngleRad = Mathf.Cos( angleRad );
    float sinAngleRad = Mathf.Sin( angleRad );

    newDirection.x =  dirX * cosAngleRad - dirZ * sinAngleRad;
    newDirection.z =  dirX * sinAngleRad + dirZ * cosAngleRad;

    newDirection.Normalize( );
    _direction[ 0 ] = newDirection;

    if ( Curve != null )
    {
      // The curve stores newDirection as its base-line direction and positions its geometry, such
      // as an arc's centre, from startPoint.
      Curve.Init( ref newDirection, ref startPoint, _flipped );

      for ( int i = 0, length = Curve.CurvesCount; i < length; ++i )
      {
        // For a single curve the indexer returns the curve itself; for a composite it returns
        // branch i.
        RailroadSegmentBaseCurve curve = Curve[ i ];

        float length1 = _length[ i ] = curve.Length;
        float baseLineLength =  _baseLineLength[ i ] = Curve.CalculateBaseLineLength( length1 ,i ) ;
        // The base line is the straight chord from start to end: a 90-degree arc of radius 10
        // gives a chord of about 14.14, so the end point lies 14.14 units along that branch's
        // direction.
        _baseLineEndPoint[ i ] = startPoint + curve.BaseLineDirection * baseLineLength;
        _direction[ i ] = curve.BaseLineDirection;
      }

      // Path 0's direction comes from the curve, which for a composite is branch 0's rotated
      // direction rather than the connection-rotated input.
      _direction[ 0 ] = newDirection = Curve.BaseLineDirection;
    }
    else
      BaseLineEndPoint = startPoint + newDirection * DefaultBaseLineLength;

    // Turns the default railroad direction onto the segment's heading; the view pool combines this
    // with the prefab's own rotation.
    Rotation = Quaternion.FromToRotation( DefaultConstants.RailroadDirection, newDirection );
  }

}
