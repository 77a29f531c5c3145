/*
 * Tracks registered tooltip sources and, on each update, finds the one under the mouse and drives
 * a fading panel that shows its text. Sources are kept in separate UI and collider lists. UI
 * sources are hit-tested first, and collider sources are checked by a physics raycast only if no
 * UI source matched. Changing the selected source sets the panel text and starts a fade in or out
 * through the nested panel's state machine and timer. Init must run before Update does any work, a
 * postponed update can force a new hit test while the mouse is still, and a second panel shows
 * tutorial tooltips at explicit positions.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NUToolTipManager : IEventUpdateable
{
    private Vector3 _currentMousePos;
    private NUToolTip _selectedToolTip;
    private readonly int _layerMask;


    private readonly List<NUToolTip> _colliderToolTipList = new List<NUToolTip>();
    private readonly List<NUToolTip> _uiToolTipList = new List<NUToolTip>();
    private readonly ToolTipPanel _toolTipPanel;
    private readonly ToolTipPanel _tutorialToolTipPanel;
    private bool isInited;
    private readonly PostponedUpdate _postponedUpdate = new PostponedUpdate();
    private bool _isEnable;
    /// <summary>
    /// Mirrors whether _selectedToolTip was null as last seen by the ToolTip setter. Code that
    /// clears _selectedToolTip directly leaves this stale, and Update detects the mismatch.
    /// </summary>
    private bool _isToolTipNull;

    public NUToolTipManager()
    {
        _toolTipPanel = new ToolTipPanel();
        _tutorialToolTipPanel = new ToolTipPanel();
        // Physics raycasts for collider tooltips use every layer except Damageable.
        _layerMask = ~(1 << LayerMask.NameToLayer("Damageable"));
        UIManager.instance.SubscribeForUpdate(this);
    }

    public NUToolTip ToolTip
    {
        get
        {
            return _selectedToolTip;
        }
        set
        {
            // Reassigning the current source does nothing, so the text is not rebuilt and the fade
            // is not restarted on every frame while the mouse stays on one source.
            if(_selectedToolTip == value)
                return;
            _selectedToolTip = value;
            _isToolTipNull = value == null;

            if(_selectedToolTip != null)
            {
                string text = _selectedToolTip.useReachText ? _selectedToolTip.reachText : _selectedToolTip.isLocalized ? _selectedToolTip.text : _selectedToolTip.text.Localize(ELCategory.Tooltip);
                if (!string.IsNullOrEmpty(text))
                {
                    // A trailing dot is added only to multi-sentence text, detected by a period
                    // followed by a space or line break, and only when the source allows it.
                    if (text.Contains(". ") || text.Contains(".\n"))
                    {
                        if (_selectedToolTip.setPointAtEndOfString)
                        {
                            text = UIHelper.SetDotAtEndOfString(text);
                        }
                    }
                }
                _toolTipPanel.Text = text;
                
            }
            // Show(true) while already visible or fading in, and Show(false) while hidden or
            // fading out, leave the panel unchanged.
            _toolTipPanel.Show(_selectedToolTip != null);
        }
    }

    public void HideCurrentToolTip()
    {
        if (!isInited)
            return;
        // Turning the panel off and then on snaps it to hidden with its timer stopped, while
        // leaving it enabled so the next selection can fade in again.
        _toolTipPanel.Enable = false;
        _toolTipPanel.Enable = true;
    }
    public void SetPostponedUpdate(float delay = 0.2f)
    {
        _postponedUpdate.SetDelay(delay);
    }

    public bool Enable 
    {
        get 
        { return _isEnable;}
        set
        {
            // Only the main panel follows this flag; the tutorial panel keeps updating and showing
            // regardless.
            _isEnable = value;
            _toolTipPanel.Enable = _isEnable;
        }
    }
    public void OnEventUpdate()
    {
        Recalculate();
    }

    public void ShowTutorialToolTip(Vector3 pos, string text)
    {
        _tutorialToolTipPanel.Position = pos;
        _tutorialToolTipPanel.Text = text;
        _tutorialToolTipPanel.Show();
    }
    public void HideTutorialToolTip()
    {
        _tutorialToolTipPanel.Show(false);
    }

    private List<NUToolTip> _GetItemList(EToolTipType type)
    {
        return type == EToolTipType.UI ? _uiToolTipList : _colliderToolTipList;
    }

    /// <summary>
    /// Add and Remove both choose the list from the source's current Type, and adding the same
    /// source twice keeps a single entry.
    /// </summary>
    public void Add(NUToolTip toolTip)
    {
        var list = _GetItemList(toolTip.Type);
        if (list.Contains(toolTip))
            return;
        list.Add(toolTip);
    }

    public void Remove(NUToolTip toolTip)
    {
        var list = _GetItemList(toolTip.Type);
        if (list.Contains(toolTip))
            list.Remove(toolTip);
    }

    public void Init()
    {
        if (isInited)
            return;
        // Panel scales and other appearance settings are read from the GUI context once, here;
        // later calls return early.
        _toolTipPanel.Init(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.toolTipScale);
        _tutorialToolTipPanel.Init(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.turorialToolTipScale);
        isInited = true;
        Enable = true;
    }

	
    /// <summary>
    /// Wraps one instance of the tooltip prefab and fades it through four states. Show moves Hide
    /// to HideToVisible or Visible to VisibleToHide and starts the timer, or reverses a fade
    /// already running, and OnTimer finishes the fade at alpha 1 or 0. Update must be called every
    /// frame to advance the timer and the alpha.
    /// </summary>
    private class ToolTipPanel
    {
        
        private GameObject _prefab;
	    private GameObject _rootGO;
	    private Text _text;
	    private CanvasGroup _canvasGroup;
	    private RectTransform _rtMainPanel;
	    private RectTransform _rtRoot;
        private EState _state;
        private Timer _timer;
	    private Vector3 _offset;
	    private Vector3 _oldPos;
        /// <summary>
        /// Counts the updates on which Position is reapplied after the text changes, so that
        /// placement uses the panel's size with the new text.
        /// </summary>
        private int isDirtyCount;
        private bool _isEnable;

	    private enum EState
	    {
	        Hide,
            HideToVisible,
            VisibleToHide,
            Visible
	    }

        public bool Enable 
        { 
            private get 
            { 
                return _isEnable; 
            } 
            set 
            { 
                _isEnable = value;
                // Disabling hides the panel at once at alpha 0 and stops the timer. Enabling only
                // sets the flag, and the panel stays hidden until Show(true) is called.
                if (_isEnable == false)
                {
                    _timer.Enable = false;
                    _state = EState.Hide;
                    SetAlpha(0);
                }
            } 
        }
        public Vector3 Position 
        { 
            private get
            {
                return _oldPos;
            } 
            set 
            { 
                _oldPos = value;
                var pos = _oldPos;
                // Both rects are measured in screen space, so the main panel's size already
                // includes the root scale set in Init.
                var panelScreen = NUToolTip.GetScreenRect(_rtRoot);
                var workPanelScreen = NUToolTip.GetScreenRect(_rtMainPanel);
                var panelWidth = workPanelScreen.width;
                var panelHeight = workPanelScreen.height;
                var posX = panelScreen.width - panelWidth;
                var posY = panelScreen.height - panelHeight;
                var pivot = Vector2.zero;
                // The panel goes to the right of the point when it fits. With Screen.width 1920,
                // panel width 300 and offset.x 20, a point at x 1500 gives 1820, which is under
                // 1920, so pivot.x is 0 and x becomes 1520. A point at x 1700 gives 2020, so
                // pivot.x becomes 1 and the panel flips to the left of the point.
                if (pos.x + panelWidth + _offset.x < Screen.width) //стрелочка в левом углу
                {
                    pivot.x = 0;
                    pos.x += _offset.x;
                }
                else //стрелочка в правом углу
                {
                    pivot.x = 1;
                    pos.x += posX - _offset.x;
                }
                // Screen y grows upward. Near the bottom, where the panel would not fit below the
                // point, pivot.y 0 puts it above the point; otherwise pivot.y 1 hangs it below.
                if (pos.y < panelHeight + _offset.y) //стрелочка в верхнем углу
                {
                    pivot.y = 0;
                    pos.y -= posY - _offset.y;
                }
                else //стрелочка в нижнем углу
                {
                    pivot.y = 1;
                    pos.y -= _offset.y;
                }
                _rtRoot.pivot = pivot;
                _rootGO.transform.position = pos;
            }
        }

	    public void Init(float scale)
	    {
            _prefab = Preloader.LoadGameObject("Database/System/DialogSystem/NewGUI/NUToolTip");
            _rootGO = Object.Instantiate(_prefab);
            _rootGO.transform.SetParent(UIManager.instance.NUToolTipRoot, false);
            // This is only the starting spot; Position overrides it once a tooltip is placed.
            _rootGO.transform.localPosition = new Vector3(100, 100, 0);
            _rootGO.transform.localScale = Vector3.one*scale;
            _rtRoot = _rootGO.GetComponent<RectTransform>();

            _text = _rootGO.transform.FindChild("Main/textContent").GetComponent<Text>();
             _text.fontSize = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.toolTipFontSize;
            _text.color = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.toolTipDefaultColor;
            _rtMainPanel = _rootGO.transform.FindChild("Main").GetComponent<RectTransform>();
            _canvasGroup = _rootGO.GetComponent<CanvasGroup>();
            SetAlpha(0);
	        _offset = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.toolTipOffset;
            // The timer calls OnTimer when a fade finishes, and Show resets its duration before
            // each fade.
            _timer = new Timer(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.toolTipFlashShow, OnTimer);
            _state = EState.Hide;
            Enable = true;
	    }
        private void OnTimer()
        {
            switch (_state)
            {
                case EState.HideToVisible:
                    _state = EState.Visible;
                    SetAlpha(1);
                    break;
                case EState.VisibleToHide:
                    _state = EState.Hide;
                    SetAlpha(0);
                    break;
            }
        }
        public string Text 
        { 
            set 
            {
                if (_text == null)
                    return;
                if (_text.text.StartsWith("Coal"))
                {
                    Debug.Log(_text.text +" / "+ value);
                }
                _text.text = value; 
                isDirtyCount = 2; 
            } 
        }

	    public void Update(float dt)
	    {
            // A disabled panel neither repositions nor fades.
            if (!Enable)
                return;
            if (isDirtyCount > 0)
            {
                isDirtyCount--;
                // Reassigning the stored point reruns the placement math with the current panel
                // size.
                Position = Position;
            }
            if (_timer == null)
                return;
            _timer.Update(dt);
            if (!_timer.Enable)
                return;
            // Alpha follows the timer only while it runs. A fade in follows the configured curve,
            // and a fade out falls linearly from 1 to 0.
            var progress = _timer.Progress;
            if (_state == EState.HideToVisible)
            {
                float alpha = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.toolTipFlashCurve.Evaluate(progress);

                SetAlpha(alpha);

            }
            else
            {
                SetAlpha(1 - progress);
            }
	    }

		private void SetAlpha(float val)
		{
		
			if (_canvasGroup == null)
				return;
			_canvasGroup.alpha = val;
		}
        public void Show(bool flag = true)
        {
            float flashShowTime = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.toolTipFlashHide;
            float flashHideTime = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.toolTipFlashShow;
           
            
            switch (_state)
            {
                case EState.Hide:
                    if (!flag)
                        return;
                    _state = EState.HideToVisible;
                    _timer.Duration = flashHideTime;
                    _timer.Enable = true;
                    break;
                case EState.HideToVisible:
                    if (flag)
                        return;
                    _state = EState.VisibleToHide;
                    // A fade already in progress is reversed instead of restarted; ToggleProgress
                    // receives the duration of the opposite fade.
                    _timer.ToggleProgress(flashShowTime);
                    break;
                case EState.VisibleToHide:
                    if (!flag)
                        return;
                    _state = EState.HideToVisible;
                    _timer.ToggleProgress(flashHideTime);
                    break;
                case EState.Visible:
                    if (flag)
                        return;
                    _state = EState.VisibleToHide;
                    _timer.Duration = flashShowTime;
                    _timer.Enable = true;
                    break;
            }
        }

        public void Clear()
        {
            // After Clear, the Text setter does nothing because _text is null.
            Object.Destroy(_rootGO);
            _rootGO = null;
            _text = null;
        }
    }

    private NUToolTip CheckColliderToolTips(Vector3 mousePos)
    {
        // No collider tooltip is returned while the dimmer is active, when there is no main
        // camera, or when the pointer is over UI.
        if (NUDimmer.Activated() || Camera.main == null || BaseInputManager.IsHitUI())
            return null;
        var ray = Camera.main.ScreenPointToRay(mousePos);

        RaycastHit hit;
        Physics.Raycast(ray, out hit, float.PositiveInfinity, _layerMask);

        if (hit.collider == null)
            return null;

        var hitGoTransform = hit.collider.gameObject.transform;

        // An exact hit on a registered object wins. Otherwise the first list entry that is an
        // ancestor of the hit object is taken, so registration order decides among nested
        // ancestors.
        var toolTipPriority = _colliderToolTipList.Find(x => x.transform == hitGoTransform);

        if (toolTipPriority != null)
        {
            return toolTipPriority;
        }

        for (int i = 0, iMax = _colliderToolTipList.Count; i < iMax; i++)
        {
            var t = _colliderToolTipList[i];
            if (TransformHelper.HasParent(hit.collider.gameObject.transform, t.transform))
                return t;
        }
        return null;
    }
    private NUToolTip CheckUIToolTips(Vector3 mousePos)
    {
        bool isDimmerActivated = NUDimmer.Activated();
        
        for (int i = 0, iMax = _uiToolTipList.Count; i < iMax; i++)
        {
            var t = _uiToolTipList[i];
            // Only enabled components count, and list order decides when several contain the
            // mouse.
            if (!t.enabled)
                continue;
            if (!t.IsContainMouse(mousePos))
                continue;
            // While the dimmer is active, only tooltips drawn above it can be selected.
            if (!isDimmerActivated)
                return t;
            if (IsTransformAfterDimmer(t))
                return t;
        }
        return null;
    }

    private bool IsTransformAfterDimmer(NUToolTip t)
    {
        
        int dimmerParentIndex = UIManager.GetSiblingRootIndex(NUDimmer.GameObject.transform);
        int toolTipParentIndex = UIManager.GetSiblingRootIndex(t.transform);

        if (toolTipParentIndex == -1 || dimmerParentIndex == -1)
        {
            return false;
        }

        // Unity UI draws later siblings on top, so a larger root sibling index means the tooltip
        // sits over the dimmer. An index of -1 for either one is treated as not over it.
        return toolTipParentIndex > dimmerParentIndex;
    }

    public void Recalculate()
    {
        // Zeroing the stored mouse position makes a later Update hit-test again unless the mouse
        // is exactly at the origin. Clearing _selectedToolTip directly leaves _isToolTipNull
        // stale, so the next Update spends its frame resyncing that flag and calling Show(false).
        _currentMousePos = Vector3.zero;
        _selectedToolTip = null;
        _toolTipPanel.Show(false);
    }

    public void Update(float dt)
    {
        // The tutorial panel and the postponed timer advance even when the manager is disabled or
        // not initialized.
        _tutorialToolTipPanel.Update(dt);
        _postponedUpdate.Update(dt);
        if (!Enable)
            return;
        if (!isInited)
            return;
        // Resyncs after _selectedToolTip was cleared without going through the setter; that frame
        // does nothing else.
        if (_selectedToolTip == null ^ _isToolTipNull)
        {
            _isToolTipNull = _selectedToolTip == null;
            _toolTipPanel.Show(_selectedToolTip != null);
            return;
        }
        _toolTipPanel.Update(dt);
        
        // Hit-testing is skipped while the mouse is still, unless a postponed update has come due;
        // the postponed flag is consumed here.
        if ((_currentMousePos == Input.mousePosition) && !_postponedUpdate.Enable)
            return;
        _postponedUpdate.Enable = false;

        _currentMousePos = Input.mousePosition;
        NUToolTip tooltip = CheckUIToolTips(_currentMousePos);

        // UI tooltips take precedence, and the collider raycast runs only when no UI source
        // contains the mouse.
        ToolTip = tooltip ?? CheckColliderToolTips(_currentMousePos);
        
        if (ToolTip == null)
            return;
        // The panel follows the mouse on every frame where the hit test runs.
        _toolTipPanel.Position = _currentMousePos;
    }

    public void Clear()
    {
        if (!isInited)
            return;
        isInited = false;
        _selectedToolTip = null;
        _toolTipPanel.Clear();
        _tutorialToolTipPanel.Clear();
    }
    /// <summary>
    /// Counts down a delay and then raises Enable once, which Update uses to force one hit test
    /// without mouse movement. For example, SetDelay(0.2) with updates of 0.1 s sets Enable on the
    /// second update.
    /// </summary>
    public class PostponedUpdate
    {
        public PostponedUpdate()
        {
            Enable = false;
        }
        private float _delay;
        public bool Enable { get; set; }

        public void SetDelay(float delay)
        {
            // A negative delay clamps to 0, which leaves the countdown idle.
            _delay = Mathf.Clamp(delay, 0, delay);
        }

        public void Update(float dt)
        {
            if (_delay <= 0)
                return;
            _delay -= dt;
            if (_delay <= 0)
                Enable = true;
        }
    }
		
    /// <summary>
    /// Unsubscribes only while the UIManager still exists; the panels are released by Clear, not
    /// here.
    /// </summary>
    public  void Destroy()
    {
        if (UIManager.IsAlive)
        {
            UIManager.instance.UnSubscribeForUpdate(this);
        }
    }
}
