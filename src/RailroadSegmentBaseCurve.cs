/*
 * Common base for track curves: it holds the curve's base-line direction, length, type and pool
 * key, and defines a two-step setup in which Init sets the base-line direction and then lets a
 * subclass place its geometry through InternalInit. Single curves report one path and index to
 * themselves, so callers can loop over Curve[i] for i below CurvesCount; composites override both
 * to expose several branches.
 */
using UnityEngine;

public abstract class RailroadSegmentBaseCurve : IKeyable
{
  protected Vector3 _baseLineDirection = Vector3.zero;
  private ERailroadSegmentCurveType _type;
  private int _key;
  private int _retainedId;

  /// <summary>
  /// Shared, mutable default used only by the angle-based Init overload.
  /// </summary>
  public static Vector3 defaultBaseLineDirection = DefaultConstants.RailroadDirection;

  /// <summary>
  /// Number of paths; stays 1 unless a subclass assigns the field, since the CurvesCount setter
  /// ignores its value.
  /// </summary>
  protected int _count = 1;

  //================================================================================================================================
  public RailroadSegmentBaseCurve( ERailroadSegmentCurveType type )
  {
    _type = type;
    // Key and RetainedId start at -1, meaning not yet assigned.
    _retainedId = _key = -1;
  }

  //================================================================================================================================
  // properties:
  public int CurvesCount
  {
    get { return _count; }
    protected set { ; }
  }

  public virtual RailroadSegmentBaseCurve this[ int i ]
  {
    get { return this; }
    protected set { ; }
  }

  public string ViewUri { get; set; }
  public int Key { get { return _key; } set { _key = value; } }
  public int RetainedId { get { return _retainedId; } set { _retainedId = value; } }
  public ERailroadSegmentCurveType Type { get { return _type; } }
  public Vector3 BaseLineDirection
  {
    get { return _baseLineDirection; }
    protected set { _baseLineDirection = value; }
  }
  public float Length
  {
    get;
    protected set;
  }

  //================================================================================================================================
  // public methods:
  public abstract void Evaluate( float offset, ref Vector3 position, out Vector3 newPosition, int index = 0 );

  public abstract float CalculateBaseLineLength( float curveLength = 0f, int index = 0 );

  /// <summary>
  /// Derives the base-line direction by rotating the default direction by connectionAngle in the
  /// x-z plane; the y component keeps its previous value.
  /// </summary>
  public void Init( ref Vector3 initialPoint, float connectionAngle, bool flipped )
  {
    float dirX = defaultBaseLineDirection.x;
    float dirZ = defaultBaseLineDirection.z;

    float angleRad = connectionAngle * Mathf.Deg2Rad;

    float cosAngleRad = Mathf.Cos( angleRad );
    float sinAngleRad = Mathf.Sin( angleRad );

    _baseLineDirection.x =  dirX * cosAngleRad - dirZ * sinAngleRad;
    _baseLineDirection.z =  dirX * sinAngleRad + dirZ * cosAngleRad;

    _baseLineDirection.Normalize( );

    InternalInit( ref initialPoint, ref _baseLineDirection, flipped );
  }

  /// <summary>
  /// Takes the direction as given, as RailroadSegment does after applying its own connection angle.
  /// </summary>
  public void Init( ref Vector3 direction, ref Vector3 initialPoint, bool flipped )
  {
    _baseLineDirection = direction;
    InternalInit( ref initialPoint, ref direction, flipped );
  }

  //================================================================================================================================
  // protected methods:
  protected virtual void InternalInit( ref Vector3 initialPoint, ref Vector3 baseLineDirection, bool flipped ){ ;}

}
