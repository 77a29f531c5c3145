/*
 * Shows a floating speech balloon: one prefab instance under the UI balloon root, with colored
 * text that follows a 3D owner on screen. Show sets the text and style and starts two timers: one
 * gets Hide as its callback after the display duration, the other drives a pop-up scale and fade.
 * Update must run each frame to advance the timers and reposition the balloon. Suspend hides the
 * balloon for a while and remembers whether it was active, so resuming restores that state.
 * Visibility is handled through CanvasGroup alpha, not by deactivating the object.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class NUBalloon {
    private const string PrefabPath = @"Database/System/DialogSystem/NewGUI/NUBalloon";

    private readonly GameObject _rootGO;
    private readonly Text _txtCaption;
    private Timer _timer;
    private Timer _effectTimer;
    private readonly CanvasGroup _canvasGroup;
    private readonly Image _backGround;
    private readonly Shadow _shadow;
    private readonly Outline _outline;
    private bool _suspended;
    private bool _isActive;
    private bool _activeBeforeSuspend;
    private Transform _ownerTransform;
    private Vector3 _offset;

    /// <summary>
    /// The constructor leaves the balloon flagged active but at zero alpha. The child paths
    /// Main/textContent and Main/bg must exist in the prefab.
    /// </summary>
    public NUBalloon() {
        GameObject root = Preloader.LoadGameObject(PrefabPath);
        _rootGO = UnityEngine.Object.Instantiate(root);
        _txtCaption = _rootGO.transform.FindChild(@"Main/textContent").GetComponent<Text>();
        _backGround = _rootGO.transform.FindChild(@"Main/bg").GetComponent<Image>();
        _shadow = _txtCaption.gameObject.GetComponent<Shadow>();
        _outline = _txtCaption.gameObject.GetComponent<Outline>();
        _canvasGroup = _rootGO.GetComponent<CanvasGroup>();

        _rootGO.transform.SetParent(UIManager.instance.NUBalloonRoot, false);
        _rootGO.transform.localPosition = new Vector3(100, 100, 0);
        _rootGO.transform.localScale = Vector3.one;
        _isActive = true;
        SetActive(false);
    }

    /// <summary>
    /// Progress 0 gives zero scale and zero alpha; 1 gives full scale and alpha 0.9. For example,
    /// 0.5 yields half scale and alpha 0.45.
    /// </summary>
    private void UpdateView(float progress) {
        _rootGO.transform.localScale = Vector3.Lerp(MathHelper.Vec3Zero, MathHelper.Vec3One, progress);
        _canvasGroup.alpha = 0.9f * progress;
    }

    public bool IsActive {
        get { return _isActive; }
    }

    public bool IsSuspended {
        get { return _suspended; }
    }

    /// <summary>
    /// Example: suspending an active balloon stores true, pauses its display timer and makes it
    /// transparent. Suspend(false) then re-enables the timer, restores the active flag and sets
    /// alpha 0.75. Repeated Suspend(true) calls keep the state stored by the first one.
    /// </summary>
    public void Suspend(bool suspend) {
        bool wasSuspended = _suspended;
        if (suspend && !wasSuspended) {
            _activeBeforeSuspend = _isActive;
        }
        _suspended = suspend;
        if (_timer.Enable && suspend) {
            _timer.Enable = false;
        } else if (!suspend && wasSuspended && _activeBeforeSuspend) {
            _timer.Enable = true;
        }
        if (suspend) {
            _isActive = false;
        } else if (wasSuspended) {
            _isActive = _activeBeforeSuspend;
        }
        if (_rootGO != null) {
            SetActive(!suspend);
        }
    }

    /// <summary>
    /// Clearing the owner, both timers and the active flag lets the pool reuse this balloon, as
    /// long as it is not suspended.
    /// </summary>
    public void Hide() {
        _ownerTransform = null;
        _timer.Enable = false;
        _effectTimer.Enable = false;
        _isActive = false;
        if (_rootGO != null) {
            SetActive(false);
        }
    }

    // Показать сообщение
    public void Show(Transform owner, string text, BaloonViewProperties properties) {
        // New timers are created on every Show, so a reused balloon drops the timing of its
        // previous message.
        _offset = properties.offset;
        _timer = new Timer(properties.duration, Hide);
        _effectTimer = new Timer(properties.popUpSpeed, () => UpdateView(1));
        _ownerTransform = owner;
        _txtCaption.fontSize = properties.fontSize;
        _txtCaption.text = text.SetColor(properties.fontColor);
        _shadow.enabled = properties.drawShadow;
        _outline.enabled = properties.drawOutline;
        _outline.effectColor = properties.outlineColor;
        _isActive = true;
        _backGround.gameObject.SetActive(properties.drawBackground);
        _timer.Enable = true;
        _effectTimer.Enable = true;
        UpdateView(0);
    }

    /// <summary>
    /// Only alpha changes here; the GameObject itself stays active.
    /// </summary>
    private void SetActive(bool state) {
        _canvasGroup.alpha = state ? 0.75f : 0;
    }

    /// <summary>
    /// When inactive, nothing advances or moves. While the effect timer is enabled, its Progress
    /// feeds UpdateView; the callback passed to it in Show sets the full size.
    /// </summary>
    public void Update(float dt) {
        if (IsActive) {
            if (_timer != null) _timer.Update(dt);
            if (_effectTimer != null) {
                _effectTimer.Update(dt);
                if (_effectTimer.Enable)
                    UpdateView(_effectTimer.Progress);
            }
            // проекция точки говорящегго на интерфейс 2д, движущуюся вместе с точкой 3д
            if (_ownerTransform != null && Camera.main != null) {
                var v = Camera.main.WorldToScreenPoint(_ownerTransform.position + _offset);
                // The root is moved only when the projected point differs from its current
                // position.
                if (Vector3.SqrMagnitude(v - _rootGO.transform.position) > 0f && _rootGO != null) {
                    _rootGO.transform.position = v;
                }
            }
        }
    }

    /// <summary>
    /// Destroys the instantiated prefab held by this balloon.
    /// </summary>
    public void Destroy() {
        UnityEngine.Object.Destroy(_rootGO);
    }


}
