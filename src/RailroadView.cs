/*
 * Builds and maintains the railroad around the player's train. InitView registers the view as
 * Instance, creates the shared roots and a ground collider object, and reserves pool entries for
 * each segment curve. Start then shows the first few segments when frustum culling is on, or views
 * for the whole railroad when it is off. Update keeps the ground under the locomotive and facing
 * its direction, and ticks the ground model. With culling on, it retains one more segment view
 * each time the locomotive enters a new segment. InitView must run before Start and Update.
 */
using UnityEngine;

public class RailroadView : BaseView<Railroad, RailroadContext>
{	
	#region Fields
        const int SegmentsToShow = 2;
		const float ColliderHeight = 0.5f;
		
		const float GroundUpOffset = 0.28f;
		
		public bool enableFrustumCulling;
		
		/// <summary>
		/// Static, so the roots are shared by all instances and outlive any one view; they are
		/// created only while null.
		/// </summary>
		private static GameObject _root;
		private static GameObject _worldObjectsRoot;
		
		private Transform _transform;
	
		private Vector3 _lastPosition;
		
		private GameObject _groundObject;
		private Ground _ground;
		
		private RailroadSegment _lastVisibleSegement;
		
		private int _lastLocomotiveSegemntId = -1;

		
		private readonly RailroadViewsPoolData _viewPoolData = new RailroadViewsPoolData();
		
	    #endregion

    #region Properties
    public static RailroadView Instance {
		 get;
		 private set;
	}
	#endregion
	
	#region Methods
	
	public GameObject GetWorldObjectRoot()
	{
		return _worldObjectsRoot;
	}
	
	public override void InitView(Railroad railroadModel, RailroadContext context)
	{
		// Set before base.InitView and cleared in OnDestroyUIInternal.
		Instance = this;
		
		base.InitView (railroadModel, context);

		_transform = transform;
		_transform.position = railroadModel.Position;

		if (_root == null) {
			_root = new GameObject("_RailroadViewRoot");
			RenderingHelper.railroadCurvesPool.Root = _root;
		}
		if (_worldObjectsRoot == null) {
			_worldObjectsRoot = new GameObject("Railroad_WorldObjectsRoot");
		}
		RenderingHelper.railroadCurvesPool.IsFrustumCulling = enableFrustumCulling;

		_worldObjectsRoot.transform.parent = transform;
		_worldObjectsRoot.transform.position = transform.position;
		_worldObjectsRoot.transform.rotation = transform.rotation;
		_worldObjectsRoot.transform.localScale = Vector3.one;


		CreateGround();

		// A looped railroad leaves out its last entry: a looped Count of 10 registers indices 0 to
		// 8.
		int count = railroadModel.Looped ? railroadModel.Count - 1: railroadModel.Count;

		for (int index = 0; index < count; ++index)
		{
			RailroadSegmentBaseCurve curve = railroadModel[index].Curve;
			RenderingHelper.railroadCurvesPool.RegisterAndReserve(curve, null, curve.ViewUri);
		}
		// One pool-data object is reused for every Retain call; only its segment changes between
		// calls.
		_viewPoolData.activate = true;
		_viewPoolData.parent = _transform;
	}
	
	private void CreateGround()
	{
		_ground = new Ground();
		
		GameObject groundObject = new GameObject("Ground");
		BoxCollider groundCollider = groundObject.AddComponent<BoxCollider>();

		groundObject.layer = LayerMask.NameToLayer("Ground");
		
		// The damage collider is 200 × 2.1 × 100, shifted 50 units along −X. The tap collider
		// below is larger and on its own layer, so damage and taps use separate colliders.
		groundCollider.size = new Vector3(200, 2.1f, 100);
		groundCollider.center = new Vector3(-50.0f, 1.0f, 0);
		
		DamageableHolder damageableHolder = groundObject.AddComponent<DamageableHolder>();
		
		damageableHolder.damageableItem = _ground;

		Rigidbody groundRigidBody = groundObject.AddComponent<Rigidbody>();

		groundRigidBody.useGravity = false;
		// Kinematic with no gravity, so Update can move it through its transform without physics
		// pulling it down.
		groundRigidBody.isKinematic = true;

		GameObject clickableGroundObject = new GameObject("GroundClickable");

		// worldPositionStays false keeps the child at local zero, so the tap collider follows the
		// ground object.
		clickableGroundObject.transform.SetParent(groundObject.transform, false);
		BoxCollider clickableCollider = clickableGroundObject.AddComponent<BoxCollider>();
		
		clickableGroundObject.layer = LayerMask.NameToLayer("Clickable");
		
		clickableCollider.size = new Vector3(500, 2.0f, 250);
		clickableCollider.center = new Vector3(-50.0f, 1.0f, 0);
		
		TappableHolder holder = clickableGroundObject.AddComponent<TappableHolder>();
		
		holder.hoverableItem = _ground;
		holder.visitableItem = _ground;
		holder.selectableItem = _ground;
		holder.interactableItem = _ground;
		
		_groundObject = groundObject;
	}
	
	public void Start()
	{
        // Here is good place to make an initial reservation especially if enableFrustumCulling set to false in prefab inspector,
        // but we have to postpone reservation in such case at least until Railroad.Ready()
        // because RailroadHelper.MakeStraitSegment() and Railroad.ConnectSegmentToEnd() for stations
        // within Railroad.Ready() use static reservation via MakeOrUseView() without taking into Frustum Culling flag acount
        if (enableFrustumCulling) {
            // The smaller of SegmentsToShow + 1 and Count: 3 for a long railroad, 2 for a railroad
            // with two segments.
            int segmentsToShow = SegmentsToShow + 1 > Model.Count ? Model.Count : SegmentsToShow + 1;
			for (int index = 0; index < segmentsToShow; ++index) {
				// _lastVisibleSegement ends as the last segment retained, and Update advances from
				// there.
				_lastVisibleSegement = _viewPoolData.segment = Model[index];
				RenderingHelper.railroadCurvesPool.Retain(_lastVisibleSegement.Curve, _viewPoolData);
			}

			if (segmentsToShow > 0) {
				// Seeds the id with the first segment, so the first advance comes when the
				// locomotive enters any other segment.
				_lastLocomotiveSegemntId = Model [0].Id;
			}
		} else {
			RailroadHelper.InitRailroadSegmentCurveViews(Model, _transform, RenderingHelper.railroadCurvesPool, true);
		}
		_transform.position = Model.Position;
	}
	
	public void Update()
	{	
		if (Model == null)
		{
			return;
		}
		
		if (Train.userTrain != null && Train.userTrain.Locomotive != null)
		{
			Carriage locomotive = Train.userTrain.Locomotive;
			// Y is fixed at 0, so the ground follows the locomotive only horizontally.
			Vector3 newPosition = new Vector3(locomotive.Position.x, 0, locomotive.Position.z);
			
			if ((_groundObject.transform.position - newPosition).sqrMagnitude > 0.0f)
			{
				_groundObject.transform.position = newPosition;
			}
			
			// Reassigns only on a real turn; for unit vectors, a dot product below 0.9999 means
			// about 0.8° or more.
			if (Vector3.Dot(_groundObject.transform.right, locomotive.Direction) < 0.9999f)
			{
				_groundObject.transform.right = locomotive.Direction;
			}
		}
		
		if (_ground != null)
		{
			_ground.Update();
		}
		
        Train train = Train.userTrain;
        if (enableFrustumCulling && train != null) {
            Carriage locomotive = train.Locomotive;
            if (locomotive == null) {
                return;
            }
            int locomotiveSegmetId = locomotive.Data.SegmentId;
            // -1 means the locomotive is on no segment. Each change advances exactly one segment,
            // even if the locomotive moved across several.
            if (_lastLocomotiveSegemntId != locomotiveSegmetId && locomotiveSegmetId != -1) {
                RailroadSegment nextSegment = _lastVisibleSegement.Next;
                if (nextSegment != null) {
                    RailroadSegment rootSegment = Model.RootSegment;
                    if (nextSegment == rootSegment) {
                        // avoid root segment graphical refresh
                        nextSegment = rootSegment.Next;
                    }
                    // When the root segment was skipped, the segment after it is the one retained.
                    _viewPoolData.segment = _lastVisibleSegement = nextSegment;
                    RenderingHelper.railroadCurvesPool.Retain(nextSegment.Curve, _viewPoolData);
                }
                // Recorded even when there is no next segment, so the same id does not retry each
                // frame.
                _lastLocomotiveSegemntId = locomotiveSegmetId;
            }
        }
	}

	protected override void OnDestroyUIInternal() {
		// The ground model is destroyed before its GameObject.
		_ground.Destroy();

        Instance = null;
		Destroy(_groundObject);
		base.OnDestroyUIInternal();
	}
	#endregion
}
