/*
 * Base for tutorial steps that highlight a target and wait for a click or a timer.
 * InitializeInternal instantiates the focus prefab under the UI root, gives its mouse-over test to
 * BaseInputManager, then asks the subclass to find its target. The sealed UpdateAction advances
 * the timer or click check, fades the highlight, then calls UpdateInternal to place it. IsComplete
 * needs the wait condition, CompleteActionInternal and, with fading on, the finished fade-out.
 */
using UnityEngine;

public abstract class SetFocusAction : GameAction
{
    private const string FocusUIPath = "UI/FocusUI";

    private bool _applyFade = true;
    /// <summary>
    /// Length in seconds of both the fade-in and the fade-out; each fade timer counts down from
    /// this value.
    /// </summary>
    const float _FadeTimeOffset = 0.2f;

    public bool useTimer;
    public float waitTime;

    protected FocusComponent focusComponent;

    private float _timer;
    private float _fadeInTimer;
    private float _fadeOutTimer;
    private bool _isFadeIn;
    private bool _isFadeOut;

    protected bool isClicked;
    protected bool isFocusAllowClick;
    private bool _isButtonDown;

    protected override void InitializeInternal()
    {
        BaseInputManager.IsMouseOverTutorialFocus = null;

        isClicked = false;
        _isFadeIn = false;
        _isFadeOut = false;
        _isButtonDown = false;

        isFocusAllowClick = true;

        // Re-initializing the same action removes the highlight it made before instead of stacking
        // a second one.
        if (focusComponent != null)
        {
            GameObject.Destroy(focusComponent.gameObject);
        }

        _fadeInTimer = _FadeTimeOffset;
        _fadeOutTimer = _FadeTimeOffset;

        GameObject focusUIprefab = GameObject.Instantiate(Preloader.LoadPrefab(FocusUIPath, string.Empty));

        if (focusUIprefab != null && UIManager.instance != null)
        {
            focusUIprefab.transform.SetParent(UIManager.instance.NURoot);
            focusUIprefab.transform.localScale = Vector3.one;
            focusComponent = focusUIprefab.GetComponent<FocusComponent>();
            focusComponent.button.blocksRaycasts = true;
            focusComponent.button.interactable = false;

            BaseInputManager.IsMouseOverTutorialFocus = focusComponent.IsMouseOverButton;

            // Runs after focusComponent is set so the subclass can use it; a false result disables
            // the action and destroys the highlight.
            var initResult = InitializeFocusComponent();
            if(useTimer)
            {
                _timer = waitTime;
            }
            if(!initResult)
            {
                isEnabled = false;
                GameObject.Destroy(focusComponent.gameObject);
            }
        }
    }

    protected abstract bool InitializeFocusComponent();

    protected abstract bool CompleteActionInternal();

    public void CompleteAction(bool force = false)
    {
        isClicked = true;

        // With fading on, only the flag is set here and UpdateAction runs the fade-out that ends
        // in OnFadeOut; force skips the fade.
        if (!_applyFade || force)
        {
            OnFadeOut();
        }
    }

    void OnFadeOut()
    {
        _isFadeOut = true;

        BaseInputManager.IsMouseOverTutorialFocus = null;

        GameObject.Destroy(focusComponent.gameObject);
    }

    void OnFadeIn()
    {
        _isFadeIn = true;
    }

    void DoFade(float time, bool isFadeOut)
    {
        // As the timer counts down, fade-in alpha rises from 0 to 1 and fade-out alpha falls from
        // 1 to 0; a timer at 0.15 gives 0.25 fading in and 0.75 fading out.
        float alpha = isFadeOut ? time/_FadeTimeOffset : 1f - time/_FadeTimeOffset;
        focusComponent.SetAlpha(alpha);
    }

    override public bool IsComplete
    {
        get
        {
            bool wait = (useTimer) ? _timer <= 0f : isClicked;
            wait = wait && CompleteActionInternal();

            return _applyFade ? wait && _isFadeOut : wait;
        }
    }

    protected float GetScaleFactor()
    {
        if (Game.IsAction)
        {
            var target = Camera.main.transform.parent;
            if (target != null)
            {
                var locomotion = target.GetComponent<CameraLocomotion>();
                // Gives 2 - RelativeZoom: 0.25 gives 1.75, 1 gives 1 and 0 gives 2; the station
                // branch uses the same formula.
                return (1f - locomotion.OrbitCamera.RelativeZoom + 1f);
            }
        }
        else if (Game.IsStation)
        {
            var target = Camera.main.transform;
            if (target != null)
            {
                var locomotion = target.GetComponent<StationCameraController>();
                return (1f - locomotion.RelativeZoom + 1f ) *1f;
            }
        }

        return 1f;
    }

    override public sealed void UpdateAction(float dt)
    {
        // In timer mode clicks are ignored; otherwise HandleClick is evaluated before
        // isFocusAllowClick, so its press latch updates every frame even while clicks are not
        // allowed.
        if (useTimer)
        {
            if(_timer > 0f)
            {
                _timer -= dt;
            }
            if(_timer <= 0f && !isClicked)
            {
                CompleteAction();
            }
        }
        else if(HandleClick() && isFocusAllowClick)
        {
            if (!isClicked)
            {
                CompleteAction();
            }
        }
        // If completion comes during the fade-in, the fade-out below also runs this frame, and its
        // alpha, set last, is the one that stays.
        if (!_isFadeIn && _fadeInTimer > 0f )
        {
            _fadeInTimer -= dt;
            DoFade(_fadeInTimer, false);

            if(_fadeInTimer <= 0f)
            {
                OnFadeIn();
            }
        }

        var useTutorialWait = (useTimer) ? _timer <= 0f : isClicked;

        if(useTutorialWait && _fadeOutTimer > 0f && !_isFadeOut )
        {
            _fadeOutTimer -= dt;
            DoFade(_fadeOutTimer, true);

            if(_fadeOutTimer <= 0f)
            {
                OnFadeOut();
            }
        }

        UpdateInternal(dt);
    }

    abstract protected void UpdateInternal(float dt);

    virtual protected bool HandleClick()
    {
        if (!_isButtonDown)
            _isButtonDown = focusComponent.IsMouseOverButton() && (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1));

        // Reports a click on the left-button release, or on a right-button press, once the latch
        // is set.
        return (Input.GetMouseButtonUp(0) || Input.GetMouseButtonDown(1)) && _isButtonDown;
    }

}
