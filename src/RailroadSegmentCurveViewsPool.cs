/*
 * Pools track view GameObjects per curve key: new items are cloned from an object or from a prefab
 * loaded by URI, parked inactive under a shared root at (-1000,-1000,-1000), and their clone-time
 * rotation and scale are remembered per key. Retaining places an item at a segment's start,
 * applies the segment's rotation and mirroring, and optionally activates it; freeing deactivates
 * it and restores the remembered transform. Fini destroys the pooled items and then the root.
 */
using UnityEngine;

/// <summary>
/// Per-retain arguments: the segment to place the view on, the parent transform, and whether to
/// activate the item.
/// </summary>
public class RailroadViewsPoolData
{
  public RailroadSegment segment;
  public Transform parent;
  public bool activate;
}

public class RailroadSegmentCurveViewsPool : BaseReservingPool<GameObject, RailroadViewsPoolData>
{
  /// <summary>
  /// Static, so every pool instance shares one root; constructing a pool with a non-null root
  /// replaces it for all of them.
  /// </summary>
  private static GameObject _root;
  private readonly Vector3 _initPosition = new Vector3( -1000f, -1000f, -1000f );
  private bool _isFrustumCulling;
  /// <summary>
  /// Cache of the last URI and its prefab, so consecutive clones of the same URI load the prefab
  /// once.
  /// </summary>
  private string _previousUri;
  private GameObject _previousPrefab;

  private readonly Quaternion[] _defaultRotations;
  private readonly Vector3[] _defaultScales;

  //=======================================================================================
  public RailroadSegmentCurveViewsPool( GameObject root = null, int maxItemsToReserve = 10, int maxKeyables = 50 ) :
    base( maxItemsToReserve, maxKeyables )
  {
    // One remembered transform per key, sized by the key limit passed to the base pool.
    _defaultRotations = new Quaternion[ _maxKeyables ];
    _defaultScales = new Vector3[ _maxKeyables ];

    if ( root != null )
      _root = root;
  }

  //=======================================================================================
  public GameObject Root { get{ return _root; } set{ _root = value; } }

  public bool IsFrustumCulling { get { return _isFrustumCulling; } set { _isFrustumCulling = value; } }

  //=======================================================================================
  private GameObject InitObject( GameObject go, Transform transform, int index )
  {
    go.SetActive( false );
    transform.parent = _root.transform;

    // Items of one key share a slot: with 10 items reserved per key, index 23 maps to slot 2.
    int keyableIndex = index / _maxItemsToReserve;
    _defaultRotations[ keyableIndex ] = transform.rotation;
    _defaultScales[ keyableIndex ] = transform.localScale;

    // Culling needs the view component, which OnRetain later fills with the segment's curve.
    if ( _isFrustumCulling )
      go.AddComponent<RailroadSegmentView>( );

    return go;
  }

  //=======================================================================================
  protected override GameObject OnClone( GameObject item, int index )
  {
    GameObject go = Object.Instantiate( item, _initPosition, item.transform.rotation );
    return InitObject( go, go.transform, index );
  }

  //=======================================================================================
  protected override GameObject OnCloneWithUri( string uri, int index )
  {
    if ( _previousUri != uri || _previousPrefab == null )
    {
      _previousPrefab = Preloader.LoadGameObject( uri, false );
      _previousUri = uri;
    }
    GameObject go = Object.Instantiate( _previousPrefab );
    Transform transform = go.transform;

    transform.position = _initPosition;

    return InitObject( go, transform, index );
  }

  //=======================================================================================
  protected override void OnRetain( GameObject item, RailroadViewsPoolData data )
  {
    if ( data != null && item != null )
    {
      RailroadSegment segment = data.segment;
      Transform transform = item.transform;

      transform.parent = data.parent;
      transform.localPosition = segment.BaseLineStartPoint;

      Quaternion rotation = transform.rotation;
      // A flipped segment is mirrored by negating the z scale and the yaw of the prefab rotation
      // before the segment rotation is applied.
      if( segment.Flipped )
      {
        Vector3 newScale = transform.localScale;
        newScale.z = -newScale.z;
        transform.localScale = newScale;

        Vector3 newRotation = rotation.eulerAngles;
        newRotation.y = -newRotation.y;
        rotation.eulerAngles = newRotation;
      }
      transform.localRotation = segment.Rotation * rotation;

      if ( _isFrustumCulling )
        item.GetComponent<RailroadSegmentView>( ).Keyable = data.segment.Curve;

      if ( data.activate )
        item.SetActive( true );
    }
  }

  //=======================================================================================
  protected override void OnFree( GameObject item, int index )
  {
    item.SetActive( false );
    Transform transform = item.transform;
    int keyableIndex = index / _maxItemsToReserve;
    // Restores the clone-time transform so the next retain starts from the unmirrored prefab
    // values.
    transform.rotation = _defaultRotations[ keyableIndex ];
    transform.localScale = _defaultScales[ keyableIndex ];
  }

  //=======================================================================================
  protected override void OnDestroyItem( GameObject item )
  {
    // Destroy is used in play mode, DestroyImmediate in the editor outside play mode.
    if ( Application.isPlaying )
      Object.Destroy( item );
    else
      Object.DestroyImmediate( item );
  }

  //=======================================================================================
  public void Fini( )
  {
    Destroy( );

    if ( _root != null )
      if ( Application.isPlaying )
        Object.Destroy( _root );
      else
        Object.DestroyImmediate( _root );
  }

  //=======================================================================================
  protected override void OnDestoryInternal( )
  {
  }


}
