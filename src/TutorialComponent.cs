/*
 * A scene component that registers with TutorialManager when enabled. When activated, it looks up
 * its tutorial and either shows a hint panel or launches a scenario. A hint waits for the panel's
 * close button, a Button or Toggle on the invocable object, or a TappableHolder check, depending
 * on hint type and trigger. Each of these calls OnInteract, which completes the tutorial, returns
 * the panel, unhooks listeners and raises onComplete. _isStarted and _isNeedReenable let a hint
 * interrupted by disabling be shown again when the component is re-enabled.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TutorialComponent : MonoBehaviour
{
    public TutorialRef tutorialReference;
    /// <summary>
    /// Object whose Button, Toggle or TappableHolder completes the hint; when it is null, this
    /// component's own gameObject is used.
    /// </summary>
    public GameObject invocableObject;
    /// <summary>
    /// Handed to the hint panel together with the action object.
    /// </summary>
    public GameObject arrowTargetObject;
    /// <summary>
    /// Raised at the end of OnInteract, after the tutorial is completed and listeners are removed.
    /// </summary>
    public UnityEvent onComplete;

    private GameObject _actionObject;
    private Tutorial _tutorial;
    private TappableHolder _tappableHolder;
    private Button _button;
    private Toggle _toggle;
    private NUHintPanel _hintPanel;
    /// <summary>
    /// True from ShowHint until OnInteract or Reset. It blocks duplicate starts and tells OnEnable
    /// and OnDisable that a hint is active.
    /// </summary>
    private bool _isStarted;
    /// <summary>
    /// Set by OnDisable while a hint is active, so the next Activate can pass its already-started
    /// guard.
    /// </summary>
    private bool _isNeedReenable;

    void OnEnable()
    {
        // Registers on every enable; OnDestroy holds the matching UnregisterComponent call.
        TutorialManager.Instance.RegisterComponent(this);

        if (TutorialManager.Instance.DrawDebug)
        {
            var strTR = tutorialReference != null ? tutorialReference.Id : "NULL";
            Debug.Log("[Tutorial Component] :: Register Component :: " + transform.name + " tutorial ref: " + strTR);
        }

        // A hint that was active when the component was disabled is shown again. _isNeedReenable
        // is still true here, so Activate does not reject it as already started.
        if (_isStarted)
        {
            if (TutorialManager.Instance.DrawDebug)
            {
                var strTR = tutorialReference != null ? tutorialReference.Id : "NULL";
                Debug.Log("[Tutorial Component] :: Call reActivate Component :: " + transform.name + " tutorial ref: " + strTR);
            }
            Activate();
        }
        // Cleared only after Activate has used it.
        _isNeedReenable = false;
    }

    /// <summary>
    /// Hides any panel and clears both flags, so the next Activate starts the hint from scratch.
    /// </summary>
    public void Reset()
    {
        if (TutorialManager.Instance.DrawDebug)
        {
            var strTR = tutorialReference != null ? tutorialReference.Id : "NULL";
            Debug.Log("[Tutorial Component] :: Reset Component on " + transform.name + " tutorial ref: " + strTR);
        }
        HideHint();
        _isStarted = false;
        _isNeedReenable = false;
    }

    /// <summary>
    /// Adapts Toggle.onValueChanged to OnInteract; the new value is ignored, so turning the toggle
    /// either on or off completes the hint.
    /// </summary>
    void OnInteractToggle(bool state)
    {
        OnInteract();
    }

    /// <summary>
    /// Shared completion path for the close button, Button, Toggle, TappableHolder and the
    /// immediate call after a scenario starts.
    /// </summary>
    void OnInteract()
    {
        if (_tutorial != null)
        {
            _tutorial.Complete();
        }

        HideHint();

        // Each listener is removed and its reference cleared, so the same control cannot complete
        // the tutorial a second time.
        if (_button != null)
        {
            _button.onClick.RemoveListener(OnInteract);
            _button = null;
        }

        if(_toggle != null)
        {
            _toggle.onValueChanged.RemoveListener(OnInteractToggle);
            _toggle = null;
        }

        if (_tappableHolder != null)
        {
            _tappableHolder.OnCheck -= OnInteract;
            _tappableHolder = null;
        }

        if(onComplete != null)
        {
            onComplete.Invoke();
        }
        // Cleared last, so a later enable does not reshow a hint that is already completed.
        _isStarted = false;
    }

    public void Activate()
    {
        // The tutorial is resolved again on every call, so reactivation reflects the manager's
        // current state for this reference.
        _tutorial = TutorialManager.Instance.Get(tutorialReference);

        // The builder collects the reference id and holder name for log lines only; it stays empty
        // when DrawDebug is off.
        var builder = new StringBuilder();
        if (TutorialManager.Instance.DrawDebug)
        {
            builder.Append(" Tutorial ref:");
            builder.Append(tutorialReference != null ? tutorialReference.Id : "NULL");
            if (_tutorial != null)
            {
                builder.Append(" HOLDER: " + _tutorial.holder.name);
            }
        }


        if (TutorialManager.Instance.DrawDebug)
        {
            Debug.Log("[Tutorial Component] :: Check Component on " + transform.name + " " + builder);;
        }

        if (_tutorial != null)
        {
            if (TutorialManager.Instance.DrawDebug)
            {
                Debug.Log("[Tutorial Component] :: Load Component on " + transform.name + " "  + builder);
            }
            // Rejects a second start unless OnDisable flagged the active hint for reshowing.
            if(_isStarted && !_isNeedReenable)
            {
                if (TutorialManager.Instance.DrawDebug)
                {
                    Debug.LogWarning("[Tutorial Component] :: " + builder + " on " + transform.name + " is already started!"); ;
                }
                return;
            }

            // A completed tutorial shows nothing and leaves the component idle.
            if (!_tutorial.isCompleted)
            {
                if (TutorialManager.Instance.DrawDebug)
                {
                    Debug.Log("[Tutorial Component] :: Show Component on " + transform.name + "  " + builder);
                }
                switch (_tutorial.holder.hintType)
                {
                    case EHintType.Info:
                    case EHintType.RequireAction:
                    case EHintType.InfoRequired:
                        ShowHint();
                        break;

                    // A scenario instantiates the holder's scenario object and completes straight
                    // away, without a hint panel.
                    case EHintType.Scenario:
                        if (_tutorial.holder.scenario != null)
                        {
                            var newActionList = Instantiate(_tutorial.holder.scenario).gameObject.GetComponent<ActionManager>();
                            // Runs the list by hand only when it does not start on load, so it is
                            // not started twice.
                            if(!newActionList.startOnLoad)
                            {
                                newActionList.Run();
                            }
                            if(TutorialManager.Instance.DrawDebug)
                            {
                                Debug.Log("[Tutorial Component] :: Start Scenario " + _tutorial.holder.scenario.name);
                            }
                        }
                        // Called even when no scenario is set, so the tutorial is still marked
                        // complete.
                        OnInteract();
                        break;
                }
            }
        }
        else
        {
            if (TutorialManager.Instance.DrawDebug)
            {
                Debug.LogWarning("[Tutorial Component] :: Can't find tutorial on " + transform.name + " " + builder); ;
            }
        }
    }

    private void ShowHint()
    {
        _isStarted = true;
        // References from any earlier hint are cleared before new listeners are looked up.
        _button = null;
        _toggle = null;
        _tappableHolder = null;
        _actionObject = invocableObject ?? gameObject;
        // The panel is taken from HintManager and handed back through Retain in HideHint.
        _hintPanel = UIManager.instance.HintManager.GetPanel();
        _hintPanel.Init(_tutorial, _actionObject, arrowTargetObject);

        // Info closes through the panel's button, RequireAction through the target control, and
        // InfoRequired through either.
        switch (_tutorial.holder.hintType)
        {
            case EHintType.Info:
                SetHintPanelListener();
                break;
            case EHintType.RequireAction:
                SetRequireActionListener();
                break;
            case EHintType.InfoRequired:
                SetHintPanelListener();
                SetRequireActionListener();
                break;
        }

        if(TutorialManager.Instance.DrawDebug)
        {
            var tut = TutorialManager.Instance.Get(tutorialReference);
            var strTR = tutorialReference != null ? tutorialReference.Id : "NULL";
            Debug.Log("[Tutorial Component] :: Show Hint Panel " + strTR + " " + (tut != null ? tut.holder.name : String.Empty));
        }
    }

    void SetHintPanelListener()
    {
        // RemoveAllListeners drops handlers from any earlier use of this panel before OnInteract
        // is added.
        _hintPanel.closeButton.onClick.RemoveAllListeners();
        _hintPanel.closeButton.onClick.AddListener(OnInteract);
    }

    void SetRequireActionListener()
    {
        // Button2D and InteractiveObject are handled; any other trigger throws
        // ArgumentOutOfRangeException.
        switch (_tutorial.holder.trigger)
        {
            case EHintTrigger.Button2D:
                if (_actionObject != null)
                {
                    _button = _actionObject.GetComponent<Button>();
                    // Both lookups run, so an object carrying both a Button and a Toggle completes
                    // on either.
                    _toggle = _actionObject.GetComponent<Toggle>();
                }
                else
                {
                    if (TutorialManager.Instance.DrawDebug)
                    {
                        Debug.LogWarning("[Tutorial Component] :: InteractiveObject for " + transform.name +
                                         " is null. GUID: " + _tutorial.holder.guid.strGuid);
                    }
                }

                if (_button != null)
                {
                    // Remove before add, so repeated setup leaves exactly one OnInteract handler.
                    _button.onClick.RemoveListener(OnInteract);
                    _button.onClick.AddListener(OnInteract);
                }
                if(_toggle != null)
                {
                    _toggle.onValueChanged.RemoveListener(OnInteractToggle);
                    _toggle.onValueChanged.AddListener(OnInteractToggle);
                }
                break;
            case EHintTrigger.InteractiveObject:
                if (_actionObject != null)
                {
                    _tappableHolder = _actionObject.GetComponent<TappableHolder>();
                    if (_tappableHolder == null)
                    {
                        // Falls back to the first TappableHolder among the children, inactive ones
                        // included.
                        var holders = _actionObject.GetComponentsInChildren<TappableHolder>(true);
                        if (holders.Length > 0)
                        {
                            _tappableHolder = holders[0];
                        }
                    }
                    if (_tappableHolder != null)
                    {
                        // Unsubscribe before subscribe, so the event keeps a single OnInteract
                        // handler.
                        _tappableHolder.OnCheck -= OnInteract;
                        _tappableHolder.OnCheck += OnInteract;
                    }
                }
                else
                {
                    if (TutorialManager.Instance.DrawDebug)
                    {
                        Debug.LogWarning("[Tutorial Component] :: InteractiveObject for " + transform.name + " is null. GUID: " + _tutorial.holder.guid.strGuid);
                    }
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void HideHint()
    {
        // The panel is handed back and the reference dropped, so a second call only logs.
        if (_hintPanel != null)
        {
            UIManager.instance.HintManager.Retain(_hintPanel);
            _hintPanel = null;
        }

        if (TutorialManager.Instance.DrawDebug)
        {
            var strTR = tutorialReference != null ? tutorialReference.Id : "NULL";
            Debug.Log("[Tutorial Component] :: Hide Hint Panel " + strTR);
        }
    }

    void DoHide()
    {
        // Hides only while a hint is active and leaves _isStarted unchanged, so a later enable can
        // reshow it.
        if (_isStarted)
        {
            HideHint();
        }
    }

    void OnDisable()
    {
        if(_isStarted)
        {
            // Marks the active hint to be shown again on the next OnEnable.
            _isNeedReenable = true;
        }
        DoHide();
    }

    public void OnDestroy()
    {
        // Hides any active hint before unregistering from the manager.
        DoHide();
        TutorialManager.Instance.UnregisterComponent(this);
    }
}
