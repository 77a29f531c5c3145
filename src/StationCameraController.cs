/*
 * Positions the station camera from per-mode reference points. It adds a drag offset from mouse
 * dragging and a pinch offset along the view, and keeps the visible ground area inside each
 * point's limits. Mode changes come through SetMode and the static zoom helpers, which move a
 * separate zoom-in point and remember the previous mode for ZoomOut. Drag events arrive through
 * the input-listener interface and are consumed once per frame in Update, which then eases
 * position and rotation toward the destination. Camera points, the current mode and the
 * destinations are static, so they outlive any one instance.
 */
using UnityEngine;
using Object = UnityEngine.Object;

[RequireComponent(typeof(PinchRecognizer))]
public class StationCameraController : MonoBehaviour, IInputListener
{
	public static StationCameraController Instance { get; private set; }
	
	/// <summary>
	/// Multiplied by Game.RealDeltaTime to give the per-frame easing factor. For example, 0.02 s
	/// moves the camera 0.14 of the way each frame.
	/// </summary>
	private const float SmoothingSpeed = 7;
	/// <summary>
	/// Horizontal mouse delta in pixels, within one drag event, that switches to the neighbouring
	/// station panel while the view is held at a side limit.
	/// </summary>
	private const float bordersSwitchLimit = 70;
	private static CameraPoint[] _cameraPoints;
	private static CameraPoint _zoomInPoint;
	private static CameraPoint _defaultPoint;
	private static EStationMode _currentMode = EStationMode.CrewManager;
	private static EStationMode _savedMode;
	private static Vector3 _destinationPosition;
	private static Quaternion _destinationRotation;
	
	public float borderScrollSpeed = 0.1f;
	public float borderOffsetPixels = 30f;
	public bool allowBorderScroll = false;
	
	private Transform _cachedTransform;
	public bool useLimits = true;
    private bool _dragEnabled = true;
	private bool _zoomEnabled = true;
	public float sensitivity = 5;
    private Vector3 _dragOffset = Vector3.zero;
	private Vector3 _pinchOffset = Vector3.zero;
	
	private MouseEvent _mouseEvent;
	private bool _isDragInput = false;
	private bool _dragStarted;
	private float _zoomDistance;
	private float _angleTune;
	
	/// <summary>
	/// True only while a drag is in progress, an unconsumed mouse event is pending, dragging is
	/// enabled and the pointer is not over UI.
	/// </summary>
	public bool Dragging
	{
		get
		{
			return _isDragInput && _mouseEvent != null && _dragEnabled && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
		}
	}
	
	private float _limitedOffset;
	private bool _limited;
	private bool _justSwitched = false;
	private bool _isNpcStation = false;

    private float minXOffset = -15.0f;
    private float maxXOffset = 15.0f;
    private float minYOffset = -6.0f;
    private float maxYOffset = 6.0f;

    private float xAngleOffset;
    private float yAngleOffset;
    public float mouseRotationSpeed = 2.0f;

    public void SetDragAndZoomEnabled(bool dragAndZoomEnabled)
	{
		_dragEnabled = dragAndZoomEnabled;
		_zoomEnabled = dragAndZoomEnabled;
	}

    private void Start()
    {
        _cachedTransform = transform;
        InputManagerHelper.RegisterListener(this);
    }

    public void OnMouseClick(MouseEvent eventData)
    {
    }

    public void OnMouseDrag(MouseEvent eventData)
	{
		if (UIManager.instance.Dimmer.isActiveAndEnabled)
			return;
		
		// Only left-button drags count, including the frame the button is released, so EndDrag is
		// still seen.
		bool isDragButtonPressed = (Input.GetMouseButton(0)) || Input.GetMouseButtonUp(0);
		
		if (isDragButtonPressed)
		{
			switch (eventData.state)
			{
				case EMouseState.StartDrag:
					OnDragStart(eventData);
					break;
				
				case EMouseState.OnDrag:
					OnDragProceed(eventData);
						break;
				
				case EMouseState.EndDrag:
					OnDragEnd(eventData);
						break;
				
			}
		}
	}
	public void Awake()
	{
		Instance = this;


		AudioListener listener = GetComponentInChildren<AudioListener>();
		if (listener != null)
		{
			Object.DestroyImmediate(listener);
		}
		
		_cachedTransform = transform;
		
		_destinationPosition = _cachedTransform.transform.position;
		_destinationRotation = _cachedTransform.transform.rotation;

		// The zoom-in point is a scene object whose pose the zoom helpers rewrite on each use.
		_zoomInPoint = new CameraPoint();
		_zoomInPoint.reference = new GameObject();
		_zoomInPoint.reference.name = "ZoomInCameraPoint";
		_zoomInPoint.type = EStationMode.ZoomIn;
		
		// Fallback point captured from the camera's starting pose, with limits of ±40 on x and ±30
		// on z. GetPoint returns it for any mode that has no configured point.
		_defaultPoint = new CameraPoint();
		_defaultPoint.reference = new GameObject();
		_defaultPoint.reference.transform.position = transform.position;
		_defaultPoint.reference.transform.rotation = transform.rotation;
		_defaultPoint.reference.name = "DefaultCameraPoint";
		_defaultPoint.type = EStationMode.MarketManager;
		_defaultPoint.leftLimit = -40;
		_defaultPoint.rightLimit = 40;
		_defaultPoint.nearLimit = -30;
		_defaultPoint.farLimit = 30;
	}
	
	private void OnDragStart(MouseEvent mouseEvent)
	{
		_isDragInput = true;
		_mouseEvent = mouseEvent;
	}
	
	private void OnDragProceed(MouseEvent mouseEvent)
	{
		_mouseEvent = mouseEvent;
	}
	
	private void OnDragEnd(MouseEvent mouseEvent)
	{
		_isDragInput = false;
		// Ending a drag re-arms panel switching for the next drag.
		_justSwitched = false;
		_mouseEvent = mouseEvent;
	}
	
	private void OnPinch(PinchGesture gesture)
	{
		// Pinch zoom is ignored while loading, while zoomed in, under an active dimmer, for a zero
		// or null gesture, when zoom is disabled, or when the pointer is over UI.
		if (!NUScreenLoader.Instance.IsOnLoad && _currentMode != EStationMode.ZoomIn && !NUDimmer.Activated()
            && gesture != null && gesture.Delta != 0 && _zoomEnabled && !BaseInputManager.IsHitUI())
		{
			CameraPoint camPoint = GetPoint(_currentMode);
			
			// Zoom distance accumulates the pinch delta, clamped to the current point's range, and
			// becomes an offset along the camera's forward direction. Limits are then re-applied
			// so the changed view stays in bounds.
			_zoomDistance += gesture.Delta;
            _zoomDistance = Mathf.Clamp(_zoomDistance, camPoint.minZoom, camPoint.maxZoom);
			
			Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
			_pinchOffset = ray.direction * _zoomDistance;
			FollowLimits(Camera.main, camPoint, ref _dragOffset, ref _angleTune);
		}
	}
	
	public float RelativeZoom
	{
		get
		{
			CameraPoint camPoint = GetPoint(_currentMode);
			// Returns 0 at the point's minZoom and 1 at its maxZoom.
			return (_zoomDistance - camPoint.minZoom) / (camPoint.maxZoom - camPoint.minZoom);
		}
	}
	
	/// <summary>
	/// Переводит экранные координаты в мировые с учетом высоты (height)
	/// По сути - плоскость с юнитами
	/// </summary>
	/// <param name="screenPosition">Screen position.</param>
	/// <param name="height">Height.</param>
	public static Vector3 GetGroundPos(Vector2 screenPosition, float height)
	{
		// Returns a vector from the camera along the screen ray whose vertical drop equals height;
		// a ray 60 degrees off straight down gets length 2 × height. Update subtracts two such
		// results, so the camera position cancels out.
		Ray ray = Camera.main.ScreenPointToRay(screenPosition);
		float angle = Vector3.Angle(ray.direction, Vector3.down);
		
		return height / Mathf.Cos(angle * Mathf.Deg2Rad) * ray.direction;
	}
	
	private void FollowLimits(Camera cam, CameraPoint camPoint, ref Vector3 offset, ref float angleTune)
	{
		Transform point = camPoint.reference.transform;		
		// Views from the point's own orientation, placed at the point plus both offsets, and
		// projects the four frustum corners onto the ground plane y = 0.
		Vector3 position = camPoint.reference.transform.position + offset + _pinchOffset;

		// Without a camera, a 45-degree field of view and a square aspect are assumed.
		float halfFov = cam != null ? (cam.fieldOfView / 2) * Mathf.Deg2Rad : 22.5f * Mathf.Deg2Rad;
		float aspect = cam != null ? cam.aspect : 1;
		int forward = 1;
		float tan = Mathf.Tan(halfFov) * forward;
		float tanAspect = tan * aspect;
		
		//Corner ray calculation
		Vector3 cornerV = position + point.forward * forward;
		cornerV += point.right * tanAspect;
		cornerV -= point.up * tan;
		// By the signs used, V lies right and down of centre, W left and down, X right and up, and
		// Y left and up. Only V and W feed the limits below.
		Ray topRightRay = new Ray(position, cornerV - position);
		
		Vector3 cornerW = position + point.forward * forward;
		cornerW -= point.right * tanAspect;
		cornerW -= point.up * tan;
		Ray bottomLeftRay = new Ray(position, cornerW - position);
		
		Vector3 cornerX = position + point.forward * forward;
		cornerX += point.right * tanAspect;
		cornerX += point.up * tan;
		Ray topLeftRay = new Ray(position, cornerX - position);
		
		Vector3 cornerY = position + point.forward * forward;
		cornerY -= point.right * tanAspect;
		cornerY += point.up * tan;
		Ray bottomRightRay = new Ray(position, cornerY - position);
		
		// A corner whose ray misses the ground, for example one aimed above the horizon, keeps its
		// unprojected point one unit ahead.
		Plane ground = new Plane(Vector3.up, new Vector3(0f, 0f, 0f));
		float rayDistance = 0;
		if (ground.Raycast(topRightRay, out rayDistance))
		{
			cornerV = topRightRay.origin + topRightRay.direction * rayDistance;
		}
		if (ground.Raycast(bottomLeftRay, out rayDistance))
		{
			cornerW = bottomLeftRay.origin + bottomLeftRay.direction * rayDistance;
		}
		if (ground.Raycast(topLeftRay, out rayDistance))
		{
			cornerX = topLeftRay.origin + topLeftRay.direction * rayDistance;
		}
		if (ground.Raycast(bottomRightRay, out rayDistance))
		{
			cornerY = bottomRightRay.origin + bottomRightRay.direction * rayDistance;
		}
		
		if (useLimits)
		{
			// If the lower edge already spans the whole allowed width, the horizontal offset is
			// dropped; otherwise the overshoot is subtracted. For example, leftLimit -40 with
			// cornerW.x at -45 adds 5 to offset.x. The corners are not recomputed, so the
			// corrected offset takes effect on the next call.
			if (cornerV.x - cornerW.x >= camPoint.rightLimit - camPoint.leftLimit)
			{
				//We see so much that we can not fix the limit position
				//so we just discard lef/right offset
				offset.x = 0;
				_limited = true;
			}
			else if (cornerW.x < camPoint.leftLimit) 
			{
				// trying to show point out of left limit
				// using offset to ajust
				offset.x -= cornerW.x - camPoint.leftLimit;
				_limited = true;
			}
			else if (cornerV.x > camPoint.rightLimit) 
			{
				// trying to show point out of right limit
				// using offset to ajust
				offset.x -= cornerV.x - camPoint.rightLimit;
				_limited = true;
			}
			else
			{
				// _limited tells Update whether a side limit is active, which is what enables
				// swiping to the next panel.
				_limited = false;
			}
			
			//Ограничения по дальности/близости

			if (cornerW.z < camPoint.nearLimit)
			{
				// Depth is corrected from the left-down corner only, in the same way as the sides.
				offset.z -= cornerW.z - camPoint.nearLimit;
			}
			else if (cornerW.z > camPoint.farLimit)
			{
				offset.z -= cornerW.z - camPoint.farLimit;
			}
			
			// Normalized depth of that corner: limits -30 and 30 with cornerW.z at 0 give 0.5.
			// Update tilts the camera by angleNod times this value.
			angleTune = (cornerW.z - camPoint.nearLimit) / (camPoint.farLimit - camPoint.nearLimit);
		}
		else
		{
			// With limits off, the corners are only logged and the offsets are left untouched.
			Debug.Log("Corners: " + cornerW + ", " + cornerV);
		}
	}
	
	private void SetDefaultZoom()
	{
		CameraPoint camPoint = GetPoint(_currentMode);
		// Resets zoom to the point's closest allowed value before a panel switch.
		_zoomDistance = camPoint.minZoom;
		
		Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
		_pinchOffset = ray.direction * _zoomDistance;
	}
	
	public void Update()
	{
		// Nothing runs until the station scene controller exists.
		if (BaseGameScene<StationSceneController>.instance == null)
		{
			return;
		}
		
		if (Dragging && !_dragStarted)
		{
			_dragStarted = true;
		}
		
		if (!Dragging)
		{
			_dragStarted = false;
		}
		
		CameraPoint camPoint = GetPoint(_currentMode);
		
		if (Dragging && _dragStarted && _currentMode != EStationMode.ZoomIn)
		{
			// Both ends of the drag are projected to one unit below camera height. The world delta
			// is then negated and scaled by sensitivity so the view moves against the pointer; a
			// world move of +2 on x with sensitivity 5 shifts the offset by -10.
			float h = Camera.main.transform.position.y + 1;
			Vector3 initialWorldPosition = GetGroundPos(_mouseEvent.screenPosition, h);
			
			Vector2 draggedScreenPosition = _mouseEvent.screenPosition + _mouseEvent.delta;
			Vector3 draggedWorldPosition = GetGroundPos(draggedScreenPosition, h);
			
			// Offset from initial drag position
			Vector3 offset = -(draggedWorldPosition - initialWorldPosition) * sensitivity;

			_dragOffset += offset;

            // Swiping past a side limit switches panels only at stations that are neither NPC nor
            // tutorial stations, and only once per drag.
            _isNpcStation = Station.Instance.CurrentTown.StationType == EStationType.NPCStation || Station.Instance.CurrentTown.StationType == EStationType.Tutorial;
            if (_limited && !_justSwitched && !_isNpcStation)
			{
				// A delta.x above 70 pixels gives _limitedOffset below -70 and triggers the left
				// button; a delta.x below -70 triggers the right button.
				_limitedOffset = -_mouseEvent.delta.x;

				// drag to left
				if(_limitedOffset < -bordersSwitchLimit)
				{
					SetDefaultZoom();
					UIManager.instance.PanelTop.stationButtonsPanel.OnClickLeftButton();
					_justSwitched = true;
				}

				// drag to right
				else if (_limitedOffset > bordersSwitchLimit)
				{
					SetDefaultZoom();
					UIManager.instance.PanelTop.stationButtonsPanel.OnClickRightButton();
					_justSwitched = true;
				}
			}
			// Consumes the event so each drag event moves the camera only once.
			_mouseEvent = null;
		}
		
		if (allowBorderScroll)
		{
			// Edge scrolling adds a fixed step per frame, not scaled by time, while the cursor is
			// within borderOffsetPixels of a screen edge.
			Vector3 mousePos = Input.mousePosition;
			if (mousePos.x >= (Screen.width - borderOffsetPixels))
			{
				_dragOffset.x += borderScrollSpeed;
			}
			if (mousePos.x <= borderOffsetPixels)
			{
				_dragOffset.x -= borderScrollSpeed;
			}
			if (mousePos.y >= (Screen.height - borderOffsetPixels))
			{
				_dragOffset.z += borderScrollSpeed;
			}
			if (mousePos.y <= borderOffsetPixels)
			{
				_dragOffset.z -= borderScrollSpeed;
			}
		}
		

		if (_currentMode != EStationMode.ZoomIn)
		{
			FollowLimits(Camera.main, camPoint, ref _dragOffset, ref _angleTune);

            if (Input.GetMouseButton(1))
            {
                xAngleOffset -= Input.GetAxis("Mouse Y") * mouseRotationSpeed;
                yAngleOffset += Input.GetAxis("Mouse X") * mouseRotationSpeed;

                yAngleOffset = Mathf.Clamp(yAngleOffset, minYOffset, maxYOffset);
                xAngleOffset = Mathf.Clamp(xAngleOffset, minXOffset, maxXOffset);
            }

            // Pitch grows from the point's own pitch by angleNod times the depth ratio, clamped
            // between that pitch and 90 degrees. For example, 45 + 20 × 0.5 gives 55.
            Vector3 rotation = camPoint.reference.transform.eulerAngles;

			rotation.x += camPoint.angleNod * _angleTune;
			rotation.x = Mathf.Clamp(rotation.x, camPoint.reference.transform.eulerAngles.x, 90);
			_destinationRotation = Quaternion.Euler(rotation);
		}

		// In zoom-in mode the offsets are ignored but kept, so they apply again after ZoomOut.
		Vector3 newPos = _destinationPosition + (_currentMode != EStationMode.ZoomIn? _dragOffset + _pinchOffset : Vector3.zero);
		_cachedTransform.transform.position = Vector3.Lerp(_cachedTransform.transform.position, newPos, Game.RealDeltaTime * SmoothingSpeed);
		_cachedTransform.transform.rotation = Quaternion.Lerp(_cachedTransform.transform.rotation, _destinationRotation, Game.RealDeltaTime * SmoothingSpeed);
    }
	
	public void SetMode(EStationMode mode)
	{  
		// Entering any mode re-enables drag and zoom.
		SetDragAndZoomEnabled(true);
		CameraPoint point = GetPoint(mode);
		// Offsets are reset only when switching between two normal modes, so going into or out of
		// zoom-in returns to the earlier framing.
		if (_currentMode != EStationMode.ZoomIn && mode != EStationMode.ZoomIn)
		{
			// We are doing nothing if we already zoom in
			
			_dragOffset = Vector3.zero;
			_pinchOffset = Vector3.zero;
			FollowLimits(Camera.main, point, ref _dragOffset, ref _angleTune);
		}
		
		_currentMode = mode;
		
		// Only the destination changes here; Update eases the camera there.
		_destinationPosition = point.reference.transform.position;
		_destinationRotation = point.reference.transform.rotation;
	}
	
	public static void SetPoints(CameraPoint[] cameraPoints)
	{
		_cameraPoints = cameraPoints;
	}
	
	/// <summary>
	/// ZoomIn always maps to the zoom point. Other modes take the first configured point of that
	/// type, or the default point if none matches or none are set.
	/// </summary>
	public static CameraPoint GetPoint(EStationMode hangarMode)
	{
		if (hangarMode == EStationMode.ZoomIn)
		{
			return _zoomInPoint;
		}

		if (_cameraPoints != null)
		{
			foreach(var cameraPoint in _cameraPoints)
			{
				if(cameraPoint.type == hangarMode)
				{
					return cameraPoint;
				}
			}
		}
		return _defaultPoint;
	}

	/// <summary>
	/// Ignored while already zoomed in, so the saved mode is never overwritten with ZoomIn.
	/// </summary>
	public static void ZoomInForManagement(Vector3 position, float angle = 60)
	{
		if (_currentMode == EStationMode.ZoomIn)
			return;
		
		Quaternion rotation = Quaternion.Euler(angle, 0, 0);
		_zoomInPoint.reference.transform.rotation = rotation;

		Vector3 posVector = position;
		// Places the zoom point 12 units back along the view. With the default 60-degree pitch,
		// that is about 10.4 units up and 6 back from position.
		Vector3 offsetVector = rotation * -Vector3.forward * 12;
		posVector += offsetVector;
		_zoomInPoint.reference.transform.position = posVector;
		
		_savedMode = _currentMode;
		if (Instance != null)
		{
			Instance.SetMode(EStationMode.ZoomIn);
		}
	}
	
	public static void ZoomInForConversation(Vector3 position, bool forced = false)
	{
		// The point is moved even when already zoomed in. Without forced, SetMode is skipped, so
		// the camera destination does not follow the move.
		Quaternion rotation = Quaternion.Euler(40, 0, 0);
		_zoomInPoint.reference.transform.rotation = rotation;

		Vector3 posVector = position;
		Vector3 offsetVector = new Vector3(4, 8, -8);
		posVector += offsetVector;
		_zoomInPoint.reference.transform.position = posVector;

		if (_currentMode != EStationMode.ZoomIn || forced)
		{
			
			// The saved mode is kept when re-entering from zoom-in, so ZoomOut still returns to
			// the mode used before zooming.
			if (_currentMode != EStationMode.ZoomIn)
			{
				_savedMode = _currentMode;
			}

			if (Instance != null)
			{
				Instance.SetMode(EStationMode.ZoomIn);
			}
		}
	}

	public static void ZoomOut()
	{
		// Acts only in zoom-in mode, returning to the mode saved on entry.
		if (_currentMode != EStationMode.ZoomIn)
			return;
		
		if (Instance != null)
		{
			Instance.SetMode(_savedMode);
		}
	}

	private void OnDestroy()
	{
		Fini();
	}
	
	/// <summary>
	/// Unregisters the current instance, destroys its object and clears Instance. It also runs from
	/// OnDestroy.
	/// </summary>
	public static void Fini()
	{
		if (Instance != null && Instance.gameObject != null)
		{
			InputManagerHelper.UnRegisterListener(Instance);
			Destroy(Instance.gameObject);
		}
		Instance = null;
	}
}
