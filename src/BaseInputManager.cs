/*
 * Routes mouse input to objects that carry a TappableHolder. Left clicks select and right clicks
 * trigger actions. Drags are projected onto the ground and passed through the current drag
 * visitor. Each LateUpdate raycasts under the cursor to start, continue or end hover. Init, run
 * from Start, caches the main camera, registers with InputManagerHelper and prepares the
 * raycaster; OnDestroy unregisters. Drag state persists between events, so a drag start that
 * arrives before the previous drag ended closes that drag first.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

#region Distanced
#endregion

public class BaseInputManager : MonoBehaviour, IInputListener
{
	/// <summary>
	/// When set, OnGUI draws the debug overlay even if Game.showUIRaycastingInfo is off.
	/// </summary>
	public bool drawDebug;

	/// <summary>
	/// Copied from the static camera cache on each Update, so the cache can be inspected in the
	/// editor.
	/// </summary>
	[Header("Debug field")]
	public Transform currentCamera;

	/// <summary>
	/// Upper bound on a drag's totalMagnitude for OnDragEnd to treat it as a click: a drag of 80
	/// (below 150) on an item that is not being dragged is replayed through DoClick.
	/// </summary>
	public float clickAccuracyByDrag = 150f;

	/// <summary>
	/// When set, IsHitUI ignores the EventSystem and reports a UI hit exactly when this returns
	/// false; Init clears it because the field is static.
	/// </summary>
	public static CheckUIDelegate IsMouseOverTutorialFocus;

	/// <summary>
	/// Holder of the drag in progress, captured at drag start or on the first drag step and cleared
	/// at drag end.
	/// </summary>
	private TappableHolder _dragHolder;
	private TappableHolder _hoverHolder;

	/// <summary>
	/// False between a drag start and its end; a new start while false ends the old drag at
	/// _lastDragPosition.
	/// </summary>
	private bool _isLastDragRecognized;
	private Vector3 _lastDragPosition;
	private ScreenRaycaster _raycaster;

	private static Transform _mainCamera;
	private float _lastCameraEuler;
	/// <summary>
	/// Last flat camera rotation, returned unchanged while no camera is cached.
	/// </summary>
	private static Quaternion _lastCamRotation;

    public void Init()
	{
		_isLastDragRecognized = true;
		IsMouseOverTutorialFocus = null;

		CheckMainCamera();

		InputManagerHelper.RegisterListener(this);

		// A ScreenRaycaster must be on the same GameObject, since Init is called on it directly.
		_raycaster = GetComponent<ScreenRaycaster>();
		_raycaster.Init();

		InputManagerHelper.Init(_raycaster);
	}

	/// <summary>
	/// Throws if no camera is tagged main, because Camera.main is then null; call it again after
	/// the main camera changes, since the cache is not refreshed otherwise.
	/// </summary>
	public static void CheckMainCamera()
	{
		_mainCamera = Camera.main.transform;
	}

	public void Start()
	{
		Init();
	}

	public void LateUpdate()
	{
		var mousePos = Input.mousePosition;
		var isHit = false;
		RaycastHit hit;

		var isHitUI = IsHitUI();

		// UI is checked first, so the cursor never hovers a world object through the UI.
		if (!isHitUI && _raycaster != null && _raycaster.Raycast(mousePos, out hit))
		{
			var tappableHolder = hit.collider.GetComponent<TappableHolder>();

			if (tappableHolder != null && ActionVisitorHolder.ActionVisitor != null &&
			    ActionVisitorHolder.ActionVisitor.HoverVisitor != null)
			{
				if (_hoverHolder != tappableHolder)
				{
					if (_hoverHolder != null && _hoverHolder.hoverableItem != null)
					{
						_hoverHolder.hoverableItem.HoverEnd(ActionVisitorHolder.ActionVisitor.HoverVisitor);
					}
					_hoverHolder = tappableHolder;
					if (_hoverHolder != null && _hoverHolder.hoverableItem != null)
					{
						_hoverHolder.hoverableItem.HoverStart(ActionVisitorHolder.ActionVisitor.HoverVisitor);
					}
				}

				// _hoverHolder cannot be null here, because it equals tappableHolder after the
				// switch above.
				if (_hoverHolder.hoverableItem != null)
				{
					var options = new InputOptions {hitPosition = hit.point};
					_hoverHolder.hoverableItem.Hover(ActionVisitorHolder.ActionVisitor.HoverVisitor, options);
				}
			}
			else
			{
				// A hit without a holder, or with no hover visitor, counts as a miss so the
				// current hover ends.
				isHit = true;
			}
		}
		else
		{
			isHit = true;
		}

		if (isHitUI || isHit)
		{
			if (ActionVisitorHolder.ActionVisitor != null &&
				ActionVisitorHolder.ActionVisitor.HoverVisitor != null &&
				_hoverHolder != null)
			{
				if (_hoverHolder.hoverableItem != null)
				{
					_hoverHolder.hoverableItem.HoverEnd(ActionVisitorHolder.ActionVisitor.HoverVisitor);
				}
				// Over UI the hover visitor is also reset; a plain miss only ends the item's
				// hover.
				if (isHitUI)
				{
					ActionVisitorHolder.ActionVisitor.HoverVisitor.Reset();
				}
			}

			// Cleared even when no visitor exists, so the next hit always gets a fresh HoverStart.
			_hoverHolder = null;
		}
	}

	private bool CameraChangedAngle()
	{
		if (_mainCamera != null)
		{
			// Reports a yaw change above 0.001 degrees and records the new yaw; a false result
			// leaves the record unchanged.
			if (Mathf.Abs(_mainCamera.eulerAngles.y - _lastCameraEuler) > 0.001f)
			{
				_lastCameraEuler = _mainCamera.eulerAngles.y;
				return true;
			}
		}

		return false;
	}

	public static Quaternion CameraFlatForward
	{
		get
		{
			// Forward is flattened onto the horizontal plane: (0, -0.6, 0.8) becomes (0, 0, 0.8),
			// normalized to (0, 0, 1), a rotation looking along +Z.
			if (_mainCamera != null)
			{
				var calulatedCameraDirection = _mainCamera.forward;
				calulatedCameraDirection.y = 0.0f;
				_lastCamRotation = Quaternion.LookRotation(calulatedCameraDirection.normalized);
			}
			return _lastCamRotation;
		}
	}

	public void Update()
	{
		currentCamera = _mainCamera;
	}

	public void OnTap(Gesture gesture)
	{

	}

	#region OnMouseClick

	public void OnMouseClick(MouseEvent eventData)
	{
		// With the debug flag handleCrashes set in a debug build, exceptions go to
		// Game.ProcessGameException instead of reaching the caller.
		if (BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.handleCrashes && UnityEngine.Debug.isDebugBuild)
		{
			try
			{
				DoClick(eventData);
			}
			catch(Exception e)
			{
				Game.ProcessGameException(e);
			}
		}
		else
		{
			DoClick(eventData);
		}
	}

	#endregion

	#region OnMouseDrag

	public void OnMouseDrag(MouseEvent eventData)
	{
		if (BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.handleCrashes && UnityEngine.Debug.isDebugBuild)
		{
			try
			{
				DoDrag(eventData);
			}
			catch(Exception e)
			{
				Game.ProcessGameException(e);
			}
		}
		else
		{
			DoDrag(eventData);
		}
	}

	private void DoDrag(MouseEvent eventData)
	{
		// An event with no holder is dropped before any drag state changes, and this includes end
		// events.
		if (eventData.holder == null)
		{
			return;
		}

		// The altitude comes from the previous event's visitor, because the visitor for the new
		// position is picked only after projecting. When no visitor exists, the altitude is 0.
		var position = GetGroundPos(eventData.hitPoint, DragVisitorHolder.CurrentDragVisitor == null ? 0 : DragVisitorHolder.CurrentDragVisitor.GroundAltitude);

		DragVisitorHolder.CurrentDragVisitor = DragVisitorFactory.GetDragVisitor(position);

		switch (eventData.state)
		{
			case EMouseState.StartDrag:
				OnDragStart(eventData.holder.gameObject, position);
				break;

			case EMouseState.OnDrag:
				OnDragProceed(eventData.holder.gameObject, position);
				break;

			case EMouseState.EndDrag:
				OnDragEnd(eventData, position);
				break;
		}
	}

	#endregion

	private void DoClick(MouseEvent eventData)
	{
		switch (eventData.button)
		{
			case EMouseButton.LeftButton:
			{
				if (IsHitUI())
					return;

				if (eventData.holder == null)
					return;

				var tappable = eventData.holder.GetComponent<TappableHolder>();

				if (tappable == null || tappable.selectableItem == null)
					return;

				// Subscribers to the holder's OnCheck run before the selection visitor is reset
				// and applied.
				tappable.CheckCallbacks();

				if (SelectionVisitorHolder.CurrentSelectionVisitor == null)
				{
					Debug.LogWarning("Fix selection visitor for scene " + SceneManager.GetActiveScene().name);
				}
				else
				{
					SelectionVisitorHolder.CurrentSelectionVisitor.Reset();
				}

				var options = new InputOptions { hitPosition = eventData.hitPoint };
				tappable.selectableItem.Set(SelectionVisitorHolder.CurrentSelectionVisitor, options);
				break;
			}
			case EMouseButton.RightButton:
			{
				if (IsHitUI())
					return;

				if(SelectionVisitorHolder.CurrentSelectionVisitor == null)
					return;

				// With no actor selected, a right click does nothing except on the world map.
				if(SelectionVisitorHolder.CurrentSelectionVisitor.Actor == null && !Game.IsWorldMap)
					return;

				if (eventData.holder == null)
					return;

				var tappable = eventData.holder.GetComponent<TappableHolder>();

				if (tappable == null || tappable.interactableItem == null)
					return;

				tappable.CheckCallbacks();

				var options = new InputOptions { hitPosition = eventData.hitPoint };

				// Checked after CheckCallbacks, so the callbacks run even when no action follows.
				if (ActionVisitorHolder.ActionVisitor == null)
					return;

				tappable.interactableItem.Action(ActionVisitorHolder.ActionVisitor, options);
				break;
			}
		}
	}

	public static bool IsHitUI()
	{
		// With no EventSystem this is false. If the tutorial delegate is set, its negated result
		// replaces this value whatever the EventSystem reports.
		var isHitUI = UnityEngine.EventSystems.EventSystem.current != null
		              && UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
		if (IsMouseOverTutorialFocus != null)
		{
			isHitUI = !IsMouseOverTutorialFocus();
		}
		return isHitUI;
	}

	public static bool IsTutorialUI()
	{
		List<RaycastResult> raycastResults;
		return IsTutorialUI(out raycastResults);
	}

	/// <summary>
	/// Raycasts all UI under the mouse and returns true only when exactly one object is hit and it
	/// is tagged TutorialUI; the full hit list is returned either way. EventSystem.current must
	/// exist.
	/// </summary>
	public static bool IsTutorialUI(out List<RaycastResult> raycastResults)
	{
		var eData = new PointerEventData(EventSystem.current) { position = Input.mousePosition };

		List<RaycastResult> results = new List<RaycastResult>();

		EventSystem.current.RaycastAll(eData, results);

		raycastResults = results;

		bool isTutorialUI = false;

		if (results.Count == 1)
		{
			foreach (var raycastResult in results)
			{
				if (raycastResult.gameObject.tag == "TutorialUI")
				{
					isTutorialUI = true;
				}
			}

			return isTutorialUI;
		}
		else
		{
			return false;
		}
	}

	#region OnDrag

	public void OnDrag(DragGesture gesture)
	{

	}

	private void OnDragStart(GameObject selection, Vector3 position)
	{
		// Captured before the rollback, which clears _dragHolder, so an emulated drag start can
		// reuse the previous holder.
		var lastDragHolder = _dragHolder;
		if (!_isLastDragRecognized)
		{
			// The previous drag never ended; it is closed at its last position, with no click
			// fallback because the event passed is null.
			RollbackLastDrag(_lastDragPosition);
		}

		// Set before the early returns, so a start over UI or without a selection still counts as
		// an open drag.
		_isLastDragRecognized = false;

		if (selection != null)
		{
			if (IsHitUI())
			{
				return;
			}

			if (!ClickVisitorHolder.CurrentClickVisitor.EmulateDragStart)
			{
				_dragHolder = selection.GetComponent<TappableHolder>();
			}
			else
			{
				_dragHolder = lastDragHolder;
			}

			if (_dragHolder != null && _dragHolder.dragableItem != null && _dragHolder.dragableItem.IsDraggable)
			{
				_dragHolder.dragableItem.DragStart(DragVisitorHolder.CurrentDragVisitor, position);
			}
		}
	}

	/// <summary>
	/// If the start captured no holder, the first step only picks up the holder under the pointer.
	/// Later steps move only items whose IsDragged is set, and they record the position for a
	/// possible rollback.
	/// </summary>
	private void OnDragProceed(GameObject selection, Vector3 position)
	{
		if (_dragHolder == null)
		{
			if (selection != null)
			{
				_dragHolder = selection.GetComponent<TappableHolder>();
			}
		}
		else if (_dragHolder.dragableItem != null && _dragHolder.dragableItem.IsDragged)
		{
			_lastDragPosition = position;
			_dragHolder.dragableItem.Drag(DragVisitorHolder.CurrentDragVisitor, position);
		}
	}

	private void OnDragEnd(MouseEvent mouseEvent, Vector3 position)
	{
		_isLastDragRecognized = true;

		if (_dragHolder != null)
		{
			if (_dragHolder.dragableItem != null && _dragHolder.dragableItem.IsDragged)
			{
				_dragHolder.dragableItem.DragEnd(DragVisitorHolder.CurrentDragVisitor, position);
			}
			else
			{
				// A short move on an item that was not dragged is replayed as a click with the
				// same event; a rollback passes null, so it never clicks.
				if (mouseEvent != null && mouseEvent.totalMagnitude < clickAccuracyByDrag)
				{
					if (_dragHolder.selectableItem != null)
					{
						DoClick(mouseEvent);
					}
					else if (_dragHolder.interactableItem != null)
					{
						DoClick(mouseEvent);
					}
				}
			}
			// Cleared whether or not anything was dragged, so the next drag starts fresh.
			_dragHolder = null;
		}
	}

	#endregion

	private void RollbackLastDrag(Vector3 position)
	{
		OnDragEnd(null, position);
	}


	private Vector3 GetGroundPos(Vector3 hitPoint, float altitude = 0)
	{
		// Intersects the camera-to-hit ray with the plane y = altitude; the distance along the
		// unit ray is the height above the plane divided by the cosine of the angle to straight
		// down. Example: a camera at y 10, altitude 0 and a ray 60 degrees from down give 10 / 0.5
		// = 20 units, landing at y 0.
		Ray ray = new Ray(_mainCamera.position, (hitPoint - _mainCamera.position).normalized);
		float angle = Vector3.Angle(ray.direction, Vector3.down);
		return  (_mainCamera.position.y - altitude) / Mathf.Cos(angle * Mathf.Deg2Rad) * ray.direction
			    + _mainCamera.position;
	}

	private void OnGUI()
	{
		// Runs for every GUI event, whether or not the debug overlay is shown.
		InputManagerHelper.CheckEvent();

		if(Game.showUIRaycastingInfo || drawDebug)
		{
			InputManagerHelper.OnGUI();


			// A selection visitor must be set while the overlay is on, because its Actor is read
			// directly.
			GUI.Box(new Rect(Screen.width / 2 - 200, 35, 400, 25), "Active Actor: " + (SelectionVisitorHolder.CurrentSelectionVisitor.Actor == null ? "NULL" : SelectionVisitorHolder.CurrentSelectionVisitor.Actor.Model.Name));
			GUI.Box(new Rect(Screen.width / 2 - 200, 60, 400, 25),
				"Actor Controlled Turret: " +
				(SelectionVisitorHolder.CurrentSelectionVisitor.Actor == null ||
				 SelectionVisitorHolder.CurrentSelectionVisitor.Actor.ControlledTurret == null
					? "NULL"
					: SelectionVisitorHolder.CurrentSelectionVisitor.Actor.ControlledTurret.Model.Name));
			GUI.Box(new Rect(Screen.width / 2 - 200, 85, 400, 25),
				"Actor model TURRET: " +
				(SelectionVisitorHolder.CurrentSelectionVisitor.Actor == null ||
				 SelectionVisitorHolder.CurrentSelectionVisitor.Actor.Model.Turret == null
					? "NULL"
					: SelectionVisitorHolder.CurrentSelectionVisitor.Actor.Model.Turret.ToString()));
			GUI.Box(new Rect(Screen.width / 2 - 200, 110, 400, 25), "Selection visitor: " + SelectionVisitorHolder.CurrentSelectionVisitor);
			if (ActionVisitorHolder.ActionVisitor != null)
			{
				GUI.Box(new Rect(Screen.width / 2 - 200, 135, 400, 25), "Action visitor: " + ActionVisitorHolder.ActionVisitor);
			}
			if (ActionVisitorHolder.ActionVisitor != null && ActionVisitorHolder.ActionVisitor.HoverVisitor != null)
			{
				GUI.Box(new Rect(Screen.width / 2 - 200, 160, 400, 25), "Hover visitor: " + ActionVisitorHolder.ActionVisitor.HoverVisitor);
			}

			List<RaycastResult> results = new List<RaycastResult>();
			IsTutorialUI(out results);

			GUI.Box(new Rect(Screen.width - 200, 145, 150, 30), "Is hit UI" + IsHitUI());
			// The box grows by 25 per result, one row per object below its header; 3 results give
			// a height of 100.
			GUI.Box(new Rect(Screen.width - 200, 170, 150, 25 * (results.Count + 1)), "UI Raycast Objects");

			for (int i = 0; i < results.Count; i++)
			{
				GUI.Label(new Rect(Screen.width - 200, 170 + 25 * (i + 1), 150, 25), results[i].gameObject.name);
			}

			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

			// Lists every physics collider along the mouse ray, not just the first hit, for
			// comparison with the UI list.
			RaycastHit[] Hits = Physics.RaycastAll(ray);

			GUI.Box(new Rect(160, 100, 300, 25 * (Hits.Length + 1)), "Raycast Objects");

			for (int i = 0; i < Hits.Length; i++)
			{
				GUI.Label(new Rect(50, 100 + 25 * (i + 1), 300, 25), Hits[i].collider.name);
			}
		}
	}

	private void OnDestroy()
	{
		InputManagerHelper.UnRegisterListener(this);
	}
}
