/*
 * Turns raw mouse input into click and drag events for registered listeners, using static state
 * kept across calls. Update polls Input, and CheckEvent converts the current GUI event; both feed
 * InternalHandleInput. That method first decides whether the pointer has moved past the drag
 * threshold since the press. It then emits a click on a release without drag, or StartDrag, OnDrag
 * and EndDrag while dragging. Each event carries a fresh raycast at the pointer and goes to a
 * snapshot of the listeners. Update does nothing until Init supplies a raycaster.
 */
using UnityEngine;
using System.Collections.Generic;

public enum EMouseButton {
    LeftButton,
    RightButton
};

/// <summary>
/// One instance is built per dispatch. When the raycast misses, holder stays null and hitPoint
/// stays zero. delta is set only for OnDrag, and totalMagnitude, a squared pixel distance from
/// startPosition, only for OnDrag and EndDrag.
/// </summary>
public class MouseEvent {
    public EMouseState state;
    public EMouseButton button;
    public Collider holder;
    public Vector3 screenPosition;
    public Vector3 hitPoint;
    public Vector3 startPosition;
    public Vector3 delta;
    public float totalMagnitude;
}

public static class InputManagerHelper {
    public static EMouseState CurrentState { get; private set; }
    /// <summary>
    /// Compared against a squared distance, so the pointer must move more than about 2.83 pixels.
    /// An offset of (2, 2) gives 8 and is not a drag, while (3, 0) gives 9 and is.
    /// </summary>
    private const float Tollerance = 8f;//pixels

    /// <summary>
    /// Screen position of the latest press of either button. A right press while the left is held
    /// overwrites it.
    /// </summary>
    private static Vector3 _startPosition;
    private static bool _isDragStarted;

    // Left button mono state
    private static bool _isLeftButtonChecked;
    private static bool _isLeftButtonDown;

    // Right button mono state
    private static bool _isRightButtonChecked;
    private static bool _isRightButtonDown;

    /// <summary>
    /// Drag detection latches: once _isDrag turns true, _isDragChecked stops it being re-evaluated
    /// until a button release clears both.
    /// </summary>
    private static bool _isDrag;
    private static bool _isDragChecked;

    /// <summary>
    /// Pointer position at the previous drag event, used to compute each OnDrag delta.
    /// </summary>
    private static Vector3 _lastDragPoint;

    private static readonly List<IInputListener> InputListeners = new List<IInputListener>();
    private static ScreenRaycaster _raycaster;

    /// <summary>
    /// Duplicate registration is ignored, so a listener receives each event at most once.
    /// </summary>
    public static void RegisterListener(IInputListener listener) {
        if (!InputListeners.Contains(listener)) {
            InputListeners.Add(listener);
        }
    }

    public static void UnRegisterListener(IInputListener listener) {
        if (InputListeners.Contains(listener)) {
            InputListeners.Remove(listener);
        }
    }

    /// <summary>
    /// Clears the button and drag flags but leaves _isDragChecked, _startPosition and the listener
    /// list as they were.
    /// </summary>
    public static void Init(ScreenRaycaster raycaster){
        _raycaster = raycaster;
        _isDragStarted = false;
        _isLeftButtonChecked = false;
        _isLeftButtonDown = false;
        _isRightButtonChecked = false;
        _isRightButtonDown = false;
        _isDrag = false;
    }

    public static void Update(){
        if (_raycaster == null){
            return;
        }
        bool leftButtonDown = Input.GetMouseButtonDown(0);
        bool leftButtonUp = Input.GetMouseButtonUp(0);
        Vector3 mousePos = Input.mousePosition;
        bool rightButtonDown = Input.GetMouseButtonDown(1);
        bool rightButtonUp = Input.GetMouseButtonUp(1);
        bool isLB = Input.GetMouseButton(0);
        bool isRB = Input.GetMouseButton(1);
        InternalHandleInput(leftButtonDown, leftButtonUp, mousePos, rightButtonDown, rightButtonUp, isLB, isRB);
    }

    public static void CheckEvent(){
        Event ev = Event.current;
        if (ev != null && ev.isMouse){
            bool leftButtonDown = ev.type == EventType.MouseDown && ev.button == 0;
            bool leftButtonUp = ev.type == EventType.MouseUp && ev.button == 0;
            // GUI events measure y downward from the top, so y is flipped to Input's bottom-up
            // convention. At screen height 1080, a GUI y of 100 becomes 980.
            var mousePos = new Vector3(ev.mousePosition.x, Screen.height - ev.mousePosition.y, 0);
            bool rightButtonDown = ev.type == EventType.MouseDown && ev.button == 1;
            bool rightButtonUp = ev.type == EventType.MouseUp && ev.button == 1;
            // The held state exists only on MouseDrag events, so through this path a button held
            // without movement produces no proceed flag.
            bool isLB = ev.type == EventType.MouseDrag && ev.button == 0;
            bool isRB = ev.type == EventType.MouseDrag && ev.button == 1;
            InternalHandleInput(leftButtonDown, leftButtonUp, mousePos, rightButtonDown, rightButtonUp, isLB, isRB);
        }
    }
    
    private static void InternalHandleInput(bool internalLBDown, bool internalLBUp, Vector3 mousePos, bool internalRBDown, bool internalRBUp, bool internalLBProceed, bool internalRBProceed) {
        // Uses state from earlier calls, before this call records any press, so the press itself
        // can never count as a drag.
        if (!_isDragChecked) {
            _isDrag = (_isLeftButtonDown || _isRightButtonDown) && (_startPosition - mousePos).sqrMagnitude > Tollerance;
            if (_isDrag) {
                _isDragChecked = true;
            }
        }

        // _isLeftButtonChecked records the press once, so repeated down signals before a release
        // do not move the start position.
        if (!_isLeftButtonChecked && internalLBDown) {
            _isLeftButtonChecked = true;
            _isLeftButtonDown = true;
            _startPosition = mousePos;
        }

        // If state was changed outside
        if (_isLeftButtonDown && internalLBUp) {
            _isLeftButtonDown = false;
            _isLeftButtonChecked = false;
            // A release without drag is a click. The raycast result, if any, goes into the event,
            // and the method returns early, skipping the drag blocks below.
            if (!_isDrag) {
                var isHit = false;
                RaycastHit hit = new RaycastHit();
                if (_raycaster != null && _raycaster.Raycast(mousePos, ref hit)) {
                    isHit = true;
                }
                if (InputListeners.Count > 0) {
                    var mouseEvent = new MouseEvent();
                    mouseEvent.screenPosition = mousePos;
                    if (isHit) { 
                        mouseEvent.hitPoint = hit.point;
                        mouseEvent.holder = hit.collider;
                    }
                    mouseEvent.startPosition = _startPosition;
                    mouseEvent.button = EMouseButton.LeftButton;
                    mouseEvent.state = EMouseState.LeftButtonClick;
                    // The listeners are copied before the loop, so listeners added or removed during
                    // dispatch take effect from the next event.
                    foreach (var listener in InputListeners.ToArray()) {
                        listener.OnMouseClick(mouseEvent);
                    }
                }
                return;
            }
        }

        // The right button follows the same press and click logic as the left one. It has its own
        // flags but shares the start position.
        if (!_isRightButtonChecked && internalRBDown) {
            _isRightButtonChecked = true;
            _isRightButtonDown = true;
            _startPosition = mousePos;
        }

        // If state was changed outside
        if (_isRightButtonDown && internalRBUp) {
            _isRightButtonChecked = false;
            _isRightButtonDown = false;
            if (!_isDrag) {
                var isHit = false;
                RaycastHit hit = new RaycastHit();
                if (_raycaster != null && _raycaster.Raycast(mousePos, ref hit)) {
                    isHit = true;
                }
                if (InputListeners.Count > 0) {
                    var mouseEvent = new MouseEvent();
                    mouseEvent.screenPosition = mousePos;
                    if (isHit) {
                        mouseEvent.hitPoint = hit.point;
                        mouseEvent.holder = hit.collider;
                    }
                    mouseEvent.startPosition = _startPosition;
                    mouseEvent.button = EMouseButton.RightButton;
                    mouseEvent.state = EMouseState.RightButtonClick;
                    foreach (var listener in InputListeners.ToArray()) {
                        listener.OnMouseClick(mouseEvent);
                    }
                }
                return;
            }
        }

        // The first held-button call after the threshold is crossed raises StartDrag. The state
        // advances even when no listener is registered.
        if (_isDrag && !_isDragStarted) {
            if (internalLBProceed || internalRBProceed) {
                _isDragStarted = true;
                var isHit = false;
                RaycastHit hit = new RaycastHit();
                if (_raycaster != null && _raycaster.Raycast(mousePos, ref hit)) {
                    isHit = true;
                }
                // _isDragStarted is now true, so the OnDrag block below also runs in this same
                // call. Its delta is zero because _lastDragPoint equals the pointer.
                _lastDragPoint = mousePos;
                if (InputListeners.Count > 0) {
                    var mouseEvent = new MouseEvent();
                    mouseEvent.screenPosition = mousePos;
                    if (isHit) {
                        mouseEvent.hitPoint = hit.point;
                        mouseEvent.holder = hit.collider;
                    }
                    mouseEvent.startPosition = _startPosition;
                    // StartDrag carries the button that began the drag.
                    mouseEvent.button = _isLeftButtonDown ? EMouseButton.LeftButton : EMouseButton.RightButton;
                    mouseEvent.state = EMouseState.StartDrag;
                    foreach (var listener in InputListeners.ToArray()) {
                        listener.OnMouseDrag(mouseEvent);
                    }
                }
            }
        }
        
        if (_isDragStarted) {
            if (internalLBProceed || internalRBProceed ) {
                if (_isDrag) {
                    var isHit = false;
                    RaycastHit hit = new RaycastHit();
                    if (_raycaster != null && _raycaster.Raycast(mousePos, ref hit)) {
                        isHit = true;
                    }
                    
                    // delta is the movement since the last drag event, and totalMagnitude is the
                    // squared distance from the press. For example, start (100, 100) and pointer
                    // (103, 104) give 25.
                    var delta = mousePos - _lastDragPoint;
                    _lastDragPoint = mousePos;
                    if (InputListeners.Count > 0) {
                        var mouseEvent = new MouseEvent();
                        mouseEvent.screenPosition = mousePos;
                        if (isHit) {
                            mouseEvent.hitPoint = hit.point;
                            mouseEvent.holder = hit.collider;
                        }
                        mouseEvent.startPosition = _startPosition;
                        mouseEvent.button = _isLeftButtonDown ? EMouseButton.LeftButton : EMouseButton.RightButton;
                        mouseEvent.state = EMouseState.OnDrag;
                        mouseEvent.delta = delta;
                        mouseEvent.totalMagnitude = (_startPosition - mousePos).sqrMagnitude;
                        foreach (var listener in InputListeners.ToArray()) {
                            listener.OnMouseDrag(mouseEvent);
                        }
                    }
                }
            }
        }

        if (_isDragStarted) {
            // Any release ends the drag and clears both buttons' flags. The event reports the left
            // button when a left release arrived, otherwise the right.
            if (internalLBUp || internalRBUp) {
                _isDragStarted = false;
                _isDragChecked = false;
                _isLeftButtonDown = false;
                _isRightButtonDown = false;
                _isLeftButtonChecked = false;
                _isRightButtonChecked = false;
                var isHit = false;
                RaycastHit hit = new RaycastHit();
                if (_raycaster != null && _raycaster.Raycast(mousePos, ref hit)) {
                    isHit = true;
                }
                
                if (InputListeners.Count > 0) {
                    var mouseEvent = new MouseEvent();
                    mouseEvent.screenPosition = mousePos;
                    if (isHit) {
                        mouseEvent.hitPoint = hit.point;
                        mouseEvent.holder = hit.collider;
                    }
                    mouseEvent.startPosition = _startPosition;
                    mouseEvent.button = internalLBUp ? EMouseButton.LeftButton : EMouseButton.RightButton;
                    mouseEvent.state = EMouseState.EndDrag;
                    mouseEvent.totalMagnitude = (_startPosition - mousePos).sqrMagnitude;
                    foreach (var listener in InputListeners.ToArray()) {
                        listener.OnMouseDrag(mouseEvent);
                    }
                }
            }
        }

        // Clears drag tracking on every release. This includes a drag that was detected but never
        // started because no held-button call followed.
        if (internalLBUp || internalRBUp) {
            _isDragStarted = false;
            _isDragChecked = false;
            _isDrag = false;
        }
    }

    /// <summary>
    /// Drops any drag in progress but keeps the button flags, so the next call re-checks the drag
    /// threshold from the stored start position.
    /// </summary>
    public static void Reset() {
        _lastDragPoint = Vector3.zero;
        _isDragStarted = false;
        _isDrag = false;
        _isDragChecked = false;
    }
    
    public static void OnGUI() {
        // Debug overlay with one 200 by 25 box per flag, stacked 25 pixels apart from mid-height
        // and placed 250 pixels in from the right edge.
        var offsetX = Screen.width - 250;
        var offsetY = Screen.height / 2f;
        GUI.Box(new Rect(offsetX, offsetY, 200, 25), "isLeftButtonChecked " + _isLeftButtonChecked);
        GUI.Box(new Rect(offsetX, offsetY + 25, 200, 25), "isLeftButtonDown " + _isLeftButtonDown);
        GUI.Box(new Rect(offsetX, offsetY + 50, 200, 25), "isRightButtonChecked " + _isRightButtonChecked);
        GUI.Box(new Rect(offsetX, offsetY + 75, 200, 25), "isRightButtonDown " + _isRightButtonDown);
        GUI.Box(new Rect(offsetX, offsetY + 100, 200, 25), "isDrag state" + _isDrag);
        GUI.Box(new Rect(offsetX, offsetY + 125, 200, 25), "isDragStarted " + _isDragStarted);
        GUI.Box(new Rect(offsetX, offsetY + 150, 200, 25), "isDragChecked " + _isDragChecked);
    }
}
