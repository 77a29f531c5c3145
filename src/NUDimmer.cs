/*
 * A single shared overlay dims the screen under the newest modal dialog and also serves for
 * full-screen fades. Activate pushes a dialog onto a stack. For the first dialog it stops time
 * unless time is already paused, disables camera pinch input and sets alpha to 0.5. Deactivate
 * pops a dialog, restores time and input when the stack empties, and shows any queued
 * CallWhenInactive dialog. FadeOut and FadeIn set a state that Update advances each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

public class NUDimmer : MonoBehaviour
{
    public const string ObjectName = "NUDimmer";

    private enum State
    {
        Normal,
        FadingOut,
        Black,
        FadingIn
    }

    /// <summary>
    /// Static members work through this object, so Create must run before SetSiblingIndex, Top,
    /// FadeOut or FadeIn; OnDestroy clears it.
    /// </summary>
    private static NUDimmer _instance;

    private State _state;
    /// <summary>
    /// Dialog stack; the last entry is the top dialog, kept just above the dimmer.
    /// </summary>
    private readonly List<NUDialogBase> _dialogs = new List<NUDialogBase>();

    /// <summary>
    /// Alpha change per unit of Game.RealDeltaTime; at the default 0.1 a full fade takes ten units.
    /// </summary>
    private float _fadeSpeed = 1f;

    private bool _fadeOnly;
    /// <summary>
    /// If time was already paused when the first dialog opened, closing the last one leaves it
    /// paused.
    /// </summary>
    private bool _pausedBefore;

    private Action OnFadeOut { get; set; }

    private Action OnFadeIn { get; set; }

    public static NUDialogBase CallWhenInactive;

    public static NUDimmer Create()
    {
        if (_instance != null)
        {
            return _instance;
        }

        GameObject go = Instantiate(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.PrefNUDimmer);
        if (go != null)
        {
            go.name = ObjectName;
            go.transform.SetParent(UIManager.instance.NURoot, false);
            go.SetActive(false);
            _instance = go.GetComponent<NUDimmer>();
        }
        return _instance;
    }

    public static bool Activated()
    {
        return _instance != null && _instance.isActiveAndEnabled;
    }

    private bool _pauseGameTime = true;
    public bool PauseGameTime
    {
        get { return _pauseGameTime;}
        set { _pauseGameTime = value; }
    }


    public static void SetSiblingIndex(int index)
    {
        _instance.transform.SetSiblingIndex(index);
    }

    public static NUDialogBase Top()
    {
        return _instance._dialogs.Count == 0 ? null : _instance._dialogs[_instance._dialogs.Count - 1];
    }

    public void Activate(NUDialogBase t)
    {
        // A dialog already on the stack is ignored, so a single Deactivate removes it.
        if (_instance._dialogs.Contains(t))
        {
            return;
        }

        if (_instance._dialogs.Count == 0)
        {
            _instance._pausedBefore = Game.IsPaused;

            if (PauseGameTime && !_instance._pausedBefore)
            {
                Game.StopTime();
            }

            PinchRecognizer pinchRecognizer = Camera.main != null ? Camera.main.gameObject.GetComponent<PinchRecognizer>() : null;
            if (pinchRecognizer != null)
            {
                pinchRecognizer.enabled = false;
            }

            // The first dialog stops any running fade and resets the tint to half alpha.
            _instance._state = State.Normal;
            Image img = _instance.GetComponent<Image>();
            Color c = img.color;
            c.a = 0.5f;
            img.color = c;
        }

        _instance._dialogs.Add(t);

        Transform nuRoot = UIManager.instance.NURoot;
        _instance.transform.SetParent(nuRoot.gameObject.transform);

        // Reparenting puts the dimmer last; moving it and then the dialog to index cnt-1 leaves
        // the dialog on top with the dimmer just below. Example: with 5 children the dimmer goes
        // to 4, then the dialog takes 4 and the dimmer drops to 3.
        int cnt = nuRoot.gameObject.transform.childCount;
        _instance.transform.SetSiblingIndex(cnt - 1);

        t.transform.SetSiblingIndex(cnt - 1);
        _instance.gameObject.SetActive(true);

        UIManager.instance.ToolTipManager.HideCurrentToolTip();
    }

    public void Deactivate(NUDialogBase t)
    {
        _instance._dialogs.Remove(t);
        if (_instance._dialogs.Count == 0)
        {
            // While fully black the dimmer stays up and fades in first; time, pinch input and the
            // waiting dialog are given back below all the same.
            if (_state == State.Normal)
            {
                _instance.gameObject.SetActive(false);
            }
            else if (_state == State.Black)
            {
                _state = State.FadingIn;
            }

            if (PauseGameTime && !_instance._pausedBefore)
            {
                Game.ResumeTime();
            }

            PinchRecognizer pinchRecognizer = Camera.main != null ? Camera.main.gameObject.GetComponent<PinchRecognizer>() : null;
            if (pinchRecognizer != null)
            {
                pinchRecognizer.enabled = true;
            }
        }
        else if (UIManager.IsAlive && UIManager.instance.NURoot != null)
        {
            int cnt = UIManager.instance.NURoot.childCount;
            _instance.transform.SetSiblingIndex(cnt - 1);
            _instance._dialogs[_instance._dialogs.Count - 1].transform.SetSiblingIndex(cnt - 1);
        }

        // This is checked after the stack update, so the queued dialog shows only once nothing is
        // open, and it fires once.
        if (CallWhenInactive != null && _instance._dialogs.Count == 0)
        {
            CallWhenInactive.Show();
            CallWhenInactive = null;
        }
    }

    public static GameObject GameObject
    {
        get
        {
            return _instance != null ? _instance.gameObject : null;
        }
    }

    /// <summary>
    /// Replaces any earlier callback; a hidden dimmer starts clear and is flagged as fade-only.
    /// </summary>
    public static void FadeOut(float speed = 0.1f, Action doAfterFadeOut = null)
    {
        _instance._fadeSpeed = speed;
        _instance.OnFadeOut = doAfterFadeOut;

        if (!Activated())
        {
            Image img = _instance.GetComponent<Image>();
            Color c = img.color;
            c.a = 0;
            img.color = c;

            _instance.gameObject.SetActive(true);
            _instance._fadeOnly = true;
        }

        _instance._state = State.FadingOut;
    }

    public static void FadeIn(float speed = 0.1f, Action doAfterFadeIn = null)
    {
        _instance._fadeSpeed = speed;
        _instance.OnFadeIn = doAfterFadeIn;

        if (!Activated())
        {
            Image img = _instance.GetComponent<Image>();
            Color c = img.color;
            c.a = 1;
            img.color = c;

            _instance.gameObject.SetActive(true);
            _instance._fadeOnly = true;
        }

        _instance._state = State.FadingIn;
    }

    [UsedImplicitly]
    private void Update()
    {
        if (_state == State.Normal || _state == State.Black)
        {
            return;
        }

        Image img = GetComponent<Image>();
        Color c = img.color;

        // k sets the direction. Example: FadingIn at alpha 0.5, speed 0.1 and delta 0.5 gives
        // 0.45.
        int k = _state == State.FadingOut ? 1 : -1;
        c.a += Game.RealDeltaTime * k * _fadeSpeed;

        // Alpha must pass 1 to finish; landing exactly on 1 takes one more frame.
        if (c.a > 1)
        {
            c.a = 1;
            _state = State.Black;
            if (OnFadeOut != null)
            {
                OnFadeOut();
                OnFadeOut = null;

                // The fade-only hide sits inside the callback check, so a fade-out without a
                // callback leaves the dimmer up and black.
                if (_fadeOnly)
                {
                    _fadeOnly = false;
                    _instance.gameObject.SetActive(false);
                }
            }
        }
        else if (c.a < 0)
        {
            c.a = 0;
            _state = State.Normal;

            // With dialogs still open the dimmer stays active at alpha 0.
            if (_instance._dialogs.Count == 0)
            {
                _instance.gameObject.SetActive(false);
            }

            if (OnFadeIn != null)
            {
                OnFadeIn();
                OnFadeIn = null;

                if (_fadeOnly)
                {
                    _fadeOnly = false;
                    _instance.gameObject.SetActive(false);
                }
            }
        }

        img.color = c;
    }

    private void OnDestroy()
    {
        _instance = null;
    }
}
