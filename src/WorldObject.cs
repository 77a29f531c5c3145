/*
 * Builds and places scenery objects around the railroad. The Factory creates three kinds:
 * landscape objects loaded from Resources under a root, stationary objects wrapped around an
 * existing scene object, and stationary objects for event markers. Each gets a bound box and the
 * Obstacle layer, and most get a box collider plus a kinematic rigidbody when they have no
 * collider. SetPosition places an object at a sideways offset from the track and retries while its
 * box overlaps another shown object from the WorldObjectManager. Position and visibility changes
 * are announced through events.
 */
using System;
using UnityEngine;

public class WorldObject : TypedModel<WorldObjectContext, WorldObject>
{
    public class Factory : BaseFactory<WorldObject, WorldObjectView, WorldObjectController, WorldObjectContext, WorldObjectHolder, WorldObject.Factory>
    {
        protected override WorldObject InternalCreateModel( WorldObjectContext context )
        {
            return new WorldObject().InitWithContextMain( context );
        }

        public WorldObject CreateLandscapeObject( WorldObjectContext context, GameObject rootObject = null )
		{
            WorldObject worldObject = new WorldObject().InitWithContextMain( context );
			// Landscape objects are marked non-stationary; the constructor's default is
			// stationary, and Update passes this flag to the box drawing.
			worldObject.IsStationary = false;

			// Without a root only the model is returned, with no view.
			if (rootObject != null)
			{
				// The prefab comes from the first view URI, and the as cast yields null when the
				// loaded asset is not a GameObject.
				GameObject go = UnityEngine.Object.Instantiate( Resources.Load( context.GetViewURI(0) ) ) as GameObject;
				if (go == null)
				{
					Debug.LogWarning("Can't instantiate " + context.GetViewURI(0));
				}

				worldObject.boundBox = new BoundBox(go, true);
				// View
				{
					if (go != null)
					{
						go.transform.parent = rootObject.transform;

						// An existing view component on the prefab is reused; otherwise one is
						// added.
						WorldObjectView worldObjectView = go.GetComponent<WorldObjectView>() ??
								  go.AddComponent<WorldObjectView>();
						worldObjectView.InitView( worldObject, context );
						CreateController( worldObject, worldObjectView, go );

						// Если нет коллайдера и Rigidbody добавим их
						if (go.GetComponent<BoxCollider>() == null)
						{
							AddBoxCollider( go, worldObject.boundBox.bounds );
							AddRigidbody( go );
						}

						// Put on the Obstacle layer.
						go.layer = LayerMask.NameToLayer("Obstacle");
					}
				}
			}

		    return worldObject;
		}

        // will be supplied GameObject with encapsulated WorldObjectContext so I might use default context object
        public WorldObject CreateStationaryObject(GameObject rootObject = null, GameObject view = null)
        {
            // Uses a default context, so the probability, offsets and flags come from
            // WorldObjectContext's own defaults.
            WorldObjectContext context = new WorldObjectContext();
            WorldObject worldObject = new WorldObject().InitWithContextMain(context);

            // The pose is copied before the root and view check, so a model returned without a
            // view still has the scene transform.
            if (view != null)
            {
                worldObject.Position = view.transform.position;
                worldObject.eulerAngles = view.transform.eulerAngles;
                worldObject.localScale = view.transform.localScale;
            }
            // Building a view requires both a root and a view object.
            if (rootObject == null || view == null)
            {
                return worldObject;
            }

            // View
            {
                WorldObjectController worldObjectController;
                WorldObjectView worldObjectView = view.GetComponent<WorldObjectView>();
                // The local found here is overwritten by CreateViewController's out argument,
                // which supplies the view used afterwards.
                if (worldObjectView == null)
                    view.AddComponent<WorldObjectView>();

                CreateViewController(worldObject, out worldObjectView,
                    out worldObjectController, view, 0, null);

                // Делаем его родителем для railcars
                if (RailroadView.Instance != null)
                    worldObjectView.transform.parent = RailroadView.Instance.GetWorldObjectRoot().transform;
                else if (WorldObjectLoader.instance != null)
                    worldObjectView.transform.parent = WorldObjectLoader.instance.StationaryObjectsRoot.transform;

                // Если нет коллайдера и Rigidbody добавим их
                worldObject.boundBox = new BoundBox(view, true);
                // As for landscape objects, a collider and rigidbody are added only when none is
                // present.
                if (view.GetComponent<BoxCollider>() == null)
                {
                    AddBoxCollider(view, worldObject.boundBox.bounds);
                    AddRigidbody(view);
                }

                view.layer = LayerMask.NameToLayer("Obstacle");
            }

            return worldObject;
        }

        private void AddBoxCollider(GameObject go, Bounds bounds)
        {
            // The collider is centred on the bounds, and its size is the bounds scaled by local
            // scale and shrunk to 90%; for example, size (10,4,2) with scale (2,1,1) gives
            // (18,3.6,1.8).
            var col = go.AddComponent<BoxCollider>();

            col.center = bounds.center;
            Vector3 scaledSize = bounds.size;
            scaledSize.x *= go.transform.localScale.x * 0.9f;
            scaledSize.y *= go.transform.localScale.y * 0.9f;
            scaledSize.z *= go.transform.localScale.z * 0.9f;
            col.size = scaledSize;
        }

        private void AddRigidbody(GameObject go)
        {
            // An existing rigidbody is reused, and it is made kinematic without gravity so physics
            // does not move the object.
            Rigidbody rB = go.GetComponent<Rigidbody>() ?? go.AddComponent<Rigidbody>();
            if (rB == null)
                return;
            rB.useGravity = false;
            rB.isKinematic = true;
        }

        /// <summary>
        /// Event-marker variant: collision comes from the marker, any BoxCollider on the object is
        /// removed, and the bound box is built with false instead of true.
        /// </summary>
        public WorldObject CreateStationaryObjectForEventMarker(EventMarker em, GameObject go = null)
        {
            WorldObjectContext context = new WorldObjectContext();
            WorldObject worldObject = new WorldObject().InitWithContextMain(context);

            if (go != null)
            {
                worldObject.Position = go.transform.position;
                worldObject.eulerAngles = go.transform.eulerAngles;
                // CheckCollision skips overlap tests whenever either object has this flag set.
                worldObject._isEnableCollision = em.EnableCollision;

                if (go.GetComponent<WorldObjectView>() == null)
                    go.AddComponent<WorldObjectView>();

                WorldObjectController worldObjectController;
                WorldObjectView worldObjectView;
                CreateViewController(worldObject, out worldObjectView, out worldObjectController, go, 0, null);

                if (RailroadView.Instance != null)
                    worldObjectView.transform.parent = RailroadView.Instance.GetWorldObjectRoot().transform;
                else if (WorldObjectLoader.instance != null)
                    worldObjectView.transform.parent = WorldObjectLoader.instance.StationaryObjectsRoot.transform;

                // скрываем объект и выставляем ему boundbox по правильному вычислению трансформы базового объекта
                worldObject.IsShowing = false;
                worldObject.localScale = worldObjectView.transform.localScale;
                worldObject.boundBox = new BoundBox(go, false);

                BoxCollider boxCollider = go.GetComponent<BoxCollider>();
                // Unity's object-to-bool conversion is false for missing or destroyed components.
                if (boxCollider)
                    UnityEngine.Object.Destroy(boxCollider);

                worldObject.IsShowing = true;
            }
            else
            {
                // With no object the model is returned with a default pose and no view.
                Debug.LogWarning("GameObject for StationaryObject is null ");
            }

            return worldObject;
        }
    }
		
    // The simulation-only World Object data class

	public bool IsStationary {
		get;
		set;
	}

    public float ScaleRatioMin
    {
        get;
        set;
    }

    public float ScaleRatioMax
    {
        get;
        set;
    }

    public float RailroadMinOffset
    {
        get;
        set;
    }

    public float RailroadMaxOffset
    {
        get;
        set;
    }

	/// <summary>
	/// Scale starts at one, so GetBounds and CheckCollision use unit scale until a factory sets it.
	/// </summary>
	public Vector3 localScale = Vector3.one;
	private bool _isEnableRotation;
    private bool _isEnableRndPosition;
    private bool _isEnableCollision;
    public Vector3 eulerAngles;
    /// <summary>
    /// Chance in the range 0..1 that SetPosition makes the object visible.
    /// </summary>
    private float _probability;
    private bool _isShowing;
    private float _baseAngleY;

    /// <summary>
    /// Both events start with an empty handler, so they can be raised without a null check.
    /// </summary>
    public event Action OnUpdatePosition = delegate { };
    public event Action OnChangeVisible = delegate { };
    /// <summary>
    /// The setter raises OnChangeVisible on every assignment, even when the value does not change.
    /// </summary>
    public bool IsShowing
    {
        get { return _isShowing; }
        set {
            _isShowing = value;
            OnChangeVisible();
        }
    }

    public BoundBox boundBox;
    public Bounds GetBounds()
    {
        // The box is moved to the current pose before its bounds are read.
        boundBox.UpdateTransform(Position, eulerAngles, localScale);
        return boundBox.bounds;
    }

    /// <summary>
    /// Private, so instances come only from the Factory; the ids stay -1 until InitWithContext.
    /// </summary>
    private WorldObject()
    {
        IsStationary = true;
        IsShowing = true;
        boundBox = BoundBox.Zero;
        Id = -1;
        ParentId = -1;
    }

    protected override WorldObject InitWithContext(WorldObjectContext context)
    {
        ParentId = -1;
        // Each initialized object takes NextId, replacing the -1 set in the constructor.
        Id = NextId;
        _isEnableRotation = context.randomRotation;
        _probability = context.probability;
        _isEnableRndPosition = context.randomPosition;
        _isEnableCollision = context.isEnableCollision;
        ScaleRatioMin = context.scaleRatioMin;
        ScaleRatioMax = context.scaleRatioMax;
        _baseAngleY = context.angle;

        return this;
    }

    //пересчитывает по позицию по дистанции

    public void SetPosition(float distance)
    {
        // Visibility is rolled once against _probability; with 0.3, about 30% of calls show the
        // object. Each pass moves 5 units further along the track, so passes sample distance+5,
        // +10 and so on. Six placements can be tried; on the seventh pass the object is hidden and
        // the loop stops, keeping the last position.
        int attempts = 0;
        IsShowing = UnityEngine.Random.value < _probability;
        do
        {
            if (attempts++ > 5)
            {
                IsShowing = false;
                break;
            }
            distance = distance + 5.0f;
            Vector3 tangent;
            Vector3 position;
            RailroadHelper.GetRailroadTransform(distance, out position, out tangent, true, 5.0f);

            // If no railroad point exists, the method returns at once, without moving the object
            // or raising OnUpdatePosition.
            if (position == MathHelper.Vec3Zero)
            {
                return;
            }

            // A zero tangent falls back to the world right axis, so LookRotation gets a usable
            // direction.
            if (tangent.sqrMagnitude <= 0.0f)
            {
                tangent = Vector3.right;
            }

            // For Y axis
            Quaternion rotat = Quaternion.AngleAxis(90.0f, MathHelper.Vec3Up);
            // Turning the tangent 90° around up makes it point sideways from the track; it then
            // sets both the facing yaw and the offset direction.
            tangent = rotat * tangent;

            float y = Quaternion.LookRotation(tangent * -1.0f, Vector3.up).eulerAngles.y;
            // Random rotation takes any yaw in 0..360; otherwise the base angle is added to the
            // yaw that faces the track.
            eulerAngles.y = _isEnableRotation ? UnityEngine.Random.value * 360.0f : _baseAngleY + y;

            float half = BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.worldWidthVer * 0.5f;
            // Shown objects start at the minimum railroad offset; hidden ones start at half the
            // world width.
            float offsetMax = IsShowing ? RailroadMinOffset : half;

            if (_isEnableRndPosition)
            {
                // A debug flag selects Unity's random source or the game's own random source.
                if (BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.useUnityRndInWorldObjects)
                {
                    offsetMax += half * UnityEngine.Random.value;
                }
                else
                {
                    offsetMax += half * Game.random.Value;
                }

                // The lower bound is the value itself, so this only caps at RailroadMaxOffset;
                // half 50, minimum 10 and a random 0.4 give 30, which a maximum of 25 cuts to 25.
                offsetMax = Mathf.Clamp(offsetMax, offsetMax, RailroadMaxOffset);
            }
            Vector3 prosthesis = tangent * offsetMax;

            // A coin flip picks the side of the track. On the minus side, objects without random
            // rotation are turned by 180°, so yaw 200 becomes 20 and yaw 90 becomes 270, keeping
            // them facing the track.
            if (UnityEngine.Random.value > 0.5f)
            {
                position = position + prosthesis;
            }
            else
            {
                position = position - prosthesis;

                if (!_isEnableRotation)
                {
                    if (eulerAngles.y > 180.0f)
                    {
                        eulerAngles.y -= 180.0f;
                    }
                    else
                    {
                        eulerAngles.y += 180.0f;
                    }
                }
            }
            Position = position;
            // Listeners are notified on every attempt, including attempts that are then rejected
            // for overlap.
            OnUpdatePosition();
        }
        while (CheckCollision());
    }

    /// <summary>
    /// Returns true when this object's box intersects the box of any other shown object. Pairs
    /// where either object has _isEnableCollision set are skipped, and so are hidden objects. Both
    /// boxes are moved to their current poses before the test.
    /// </summary>
    bool CheckCollision()
    {
        boundBox.UpdateTransform(Position, eulerAngles, localScale);
        var entities = Singleton<WorldObjectManager>.instance.Entities();
        foreach (var wo in entities)
        {
            if (wo != this)
            {
                if (_isEnableCollision || wo._isEnableCollision)
                    continue;
                if (!wo.IsShowing)
                    continue;
                wo.boundBox.UpdateTransform(wo.Position, wo.eulerAngles, wo.localScale);
                if (BoundBox.TestIntersection(boundBox, wo.boundBox))
                    return true;
            }
        }
        return false;
}

    public override void Update(float dt)
    {
        // Draws the bound box each update, passing IsStationary.
        boundBox.Draw(IsStationary);
    }
}
