/*
 * Focus steps aimed at screen UI. SetUIFocus highlights either a UI component found by name under
 * the UI root (Legacy) or the rectangle from focusRect (Manual), optionally pausing the game.
 * SetUIFocusAndShowDialog adds a tutorial info dialog and finishes only when that dialog's
 * callback fires, ignoring clicks on the highlight.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SetUIFocus : SetFocusAction
{
    private Rect _finalrect;

    public Rect focusRect = new Rect(0.5f, 0.5f, 200f, 200f);
    [NonLocalizable]
    public string componentName;

    // used legacy
    public float NGUIWidth;
    public float NGUIHeight;

    // 32 its a half border size of FocusComponetBorder sprite
    public float legacyUIborderOffset = 32f;

    public enum UIType
    {
        Legacy,
        [System.Obsolete]
        NGUI,
        Manual
    }

    public UIType uiType = UIType.Manual;
    public bool handleMouseDownForNGUI;
    public bool usePause;

    private Transform _nGUIGameObject;
    private RectTransform _uiRectTransform;

    public override GameActionType Actiontype
    {
        get
        {
            return GameActionType.UIAction;
        }
    }

    protected override bool InitializeFocusComponent()
    {
        // Flips y to the other edge, so focusRect.y 0.3 becomes 0.7; width and height pass through
        // unchanged.
        _finalrect = new Rect(focusRect.x, 1f - focusRect.y, focusRect.width, focusRect.height);

        switch (uiType)
        {
            case UIType.Legacy:
                // Looks the component up by name among the UI root's children; if none matches,
                // the step still starts but nothing is placed.
                var go = UIManager.instance.NURoot.GetTransformInChildren(componentName);
                if (go != null)
                {
                    _uiRectTransform = go.GetComponent<RectTransform>();
                }
                else
                {
                    Debug.LogWarning(name + " can't find UI component with name : " + componentName);
                }

                break;
            case UIType.Manual:
                _finalrect = new Rect(focusRect.x, 1f - focusRect.y, focusRect.width, focusRect.height);

                break;
        }
        // The pause is taken here; only a Legacy hit in HandleClick resumes it.
        if (usePause)
        {
            Game.Pause();
        }
        return true;
    }
    protected override void UpdateInternal(float dt)
    {
        switch (uiType)
        {
            case UIType.Legacy:
                if (_uiRectTransform != null)
                {
                    focusComponent.Set(_uiRectTransform, legacyUIborderOffset);
                }

                break;
            case UIType.Manual:
                // Rebuilt every frame so edits to focusRect show while the step runs.
                _finalrect = new Rect(focusRect.x, 1f - focusRect.y, focusRect.width, focusRect.height);
                focusComponent.Set(_finalrect);

                break;
        }
    }

    protected override bool HandleClick()
    {
        var isHit = false;
        switch (uiType)
        {
            case UIType.Legacy:
                // Legacy mode reacts only on the left-button release and raycasts all UI under the
                // cursor.
                if (Input.GetMouseButtonUp(0))
                {
                    var pointer = new PointerEventData(EventSystem.current);
                    pointer.position = Input.mousePosition;

                    var raycastResults = new List<RaycastResult>();

                    EventSystem.current.RaycastAll(pointer, raycastResults);

                    foreach (var result in raycastResults)
                    {
                        // Raycast results come nearest first, so the highlight image marks the hit
                        // and only buttons listed after it, beneath it, receive the forwarded
                        // click.
                        if (result.gameObject.name == "FocusComponentImage")
                        {
                            isHit = true;
                        }

                        var button = result.gameObject.GetComponent<Button>();
                        if (button != null)
                        {
                            if (isHit)
                            {
                                button.OnPointerClick(pointer);
                            }
                        }
                    }
                }
                break;
            case UIType.Manual:
                // Manual and the obsolete NGUI type use the base latch-and-release check.
                return base.HandleClick();
            default:
                return base.HandleClick();
        }

        if (isHit && usePause)
        {
            Game.Resume(false);
        }

        return isHit;
    }

    protected override bool CompleteActionInternal()
    {
        return true;
    }
}

/// <summary>
/// Shows a tutorial info dialog alongside the UI focus; completion is driven by the dialog's
/// callback.
/// </summary>
public class SetUIFocusAndShowDialog : SetUIFocus
{
    [Header("Dialog")]
    public string caption;
    public string header;
    [Multiline]
    public string text;
    public bool modalWindow;
    public string buttonText = "Ok";
    public bool pauseOnShow = true;

    private bool _isComplete;

    protected override bool InitializeFocusComponent()
    {
        isClicked = false;
        _isComplete = false;

        // Clicks on the highlight never complete this step; only the dialog callback does.
        isFocusAllowClick = false;

        if (pauseOnShow)
        {
            Game.Pause();
        }

        UIManager.instance.TutorialInfoDialog.IsModal = modalWindow;
        UIManager.instance.TutorialInfoDialog.Show(caption.Localize(),
            header.Localize(),
            text.Localize(),
            buttonText.Localize(),
            null, null,
            (result, value) =>
            {
                // The callback resumes the pause from pauseOnShow, starts the fade-out through
                // CompleteAction, and only then lets CompleteActionInternal pass.
                if (pauseOnShow)
                {
                    Game.Resume(false);
                }

                CompleteAction();
                _isComplete = true;
            });
        // The base call sets up the rectangle or component and pauses again if usePause is set.
        return base.InitializeFocusComponent();
    }

    protected override bool CompleteActionInternal()
    {
        return _isComplete;
    }
}
