/*
 * Base classes for the UI dialogs. NUDialog<T>.Create loads a prefab named after the dialog type,
 * reads the type's DialogCustomize settings, wires close handling, runs OnCreate and returns the
 * dialog hidden. NUDialogBase handles showing and hiding, including sounds, the dimmer for modal
 * dialogs and station-camera input, dragging clamped to the screen, the caption and close-button
 * panels, and size and position helpers.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class NUDialog<T> : NUDialogBase where T : NUDialog<T>
{
    /// <summary>
    /// The prefab path is this folder plus the type name, e.g. NUCredits for NUCredits.
    /// </summary>
    private const string PrefabFolder = "Database/System/DialogSystem/NewGUI/";

    /// <summary>
    /// Instantiates the prefab named after the dialog type under the UI root, applies the type's
    /// Customize settings and leaves the dialog hidden until Show. Null when there is no prefab.
    /// </summary>
    public static T Create()
    {
        GameObject prefab = Preloader.LoadGameObject(PrefabFolder + typeof(T).Name);
        if (prefab == null)
        {
            Debug.LogError("Can't create " + typeof(T).Name + " from prefab: " + PrefabFolder + typeof(T).Name);
            return null;
        }

        GameObject go = Instantiate(prefab);
        go.transform.SetParent(UIManager.instance.NURoot, false);
        T dialog = go.GetComponent<T>();

        // Customize is read once here, so _modal and _showPanel stay fixed afterwards.
        DialogCustomize customize = dialog.Customize();
        dialog._modal = customize.modal;
        dialog._showPanel = customize.showBG;
        // The caption and close buttons live under Panel, so they are set only with a background;
        // otherwise _caption stays null.
        if (customize.showBG)
        {
            dialog._caption = go.transform.FindChild("Panel/TU/TopLabel").GetComponent<Text>();
            dialog.SetDialogLocalizedCaption(customize.caption);
            dialog.CloseButtonShown = customize.closeButton;
        }

        // A dialog that sets no close handler of its own is hidden by its close button.
        if (dialog.OnClose == null)
        {
            dialog.OnClose = dialog.OnCloseAction;
        }
        if (dialog.OnCreate != null)
        {
            dialog.OnCreate();
        }

        // Starting inactive lets the first Show(true) pass the activeSelf check and play sound and
        // dimmer.
        go.SetActive(false);
        return dialog;
    }
}

public abstract class NUDialogBase : NUBaseObject, IDragHandler
{
    #region Variables

    /// <summary>
    /// When true, OnPointerDown and OnPointerUp leave camera drag and zoom alone.
    /// </summary>
    protected bool _pointerEntered;
    protected bool _movable = true;
    protected bool _modal;
    protected bool _showPanel = true;
    protected bool _closeButtonShown;

    protected Text _caption;
    
    /// <summary>
    /// Raised by the base OnCloseAction after hiding, not by Show(false).
    /// </summary>
    public event Action OnHide;

    protected Action OnClose { get; set; }
    /// <summary>
    /// Called once in Create, before the dialog is deactivated.
    /// </summary>
    protected Action OnCreate { get; set; }

    #endregion

    #region Properties

    public string Caption
    {
        set { _caption.text = value; }
    }

    public bool CloseButtonShown
    {
        get { return _closeButtonShown; }
        set
        {
            _closeButtonShown = value;

            // TR is shown when the close button is off and TRU when it is on, so exactly one of
            // them is active.
            GameObject gTopRightColose = transform.FindChild("Panel/TR").gameObject;
            gTopRightColose.SetActive(!value);

            GameObject gTopRightCloseU = transform.FindChild("Panel/TRU").gameObject;
            gTopRightCloseU.SetActive(value);
        }
    }

    public bool IsActive { get { return gameObject.activeSelf; } }

    #endregion

    #region Mono

    private RectTransform _transform;
    private void Start()
    {
        // Cached here, so OnDrag ignores drags until Start has run.
        _transform = GetComponent<RectTransform>();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (_transform != null && _movable)
        {
            // Moves by the pointer delta, with the delta first corrected so the screen bounding
            // box stays at least 20 from the left, right and bottom edges and 40 from the top.
            Vector3 position = new Vector3(eventData.delta.x, eventData.delta.y);
            Vector3[] corners= new Vector3[4];
            _transform.GetWorldCorners(corners);
            Vector2[] screenPoints = new Vector2[4];
            float xMin = float.MaxValue;
            float xMax = float.MinValue;
            float yMin = float.MaxValue;
            float yMax = float.MinValue;
            const int border = 20;
            for (int i=0;i<4;i++)
            {
                // Corners are shifted by the proposed move before converting; a null camera treats
                // world positions as screen positions.
                screenPoints[i] = RectTransformUtility.WorldToScreenPoint(null, corners[i] + position);
                if (screenPoints[i].x < xMin  ) xMin = screenPoints[i].x;
                if (screenPoints[i].x > xMax  ) xMax = screenPoints[i].x;
                if (screenPoints[i].y < yMin  ) yMin = screenPoints[i].y;
                if (screenPoints[i].y > yMax  ) yMax = screenPoints[i].y;
            }
            float xRightLimit = Screen.width - border;
            float yBottomLimit = border;
            float yTopLimit = Screen.height - border*2;

            // Left wins over right, e.g. xMin 5 adds 15 so the left edge lands at 20.
            if (xMin < border) position.x += border - xMin;
            else if (xMax > xRightLimit) position.x -= (xMax - xRightLimit);

            if (yMin < yBottomLimit) position.y += yBottomLimit - yMin;
            else if (yMax > yTopLimit) position.y -= (yMax - yTopLimit);
            _transform.position += position;
        }
    }
    #endregion

    #region Customize

    protected virtual DialogCustomize Customize() {
        // Defaults: no caption, close button shown, modal, background shown.
        return new DialogCustomize(string.Empty);
    }

    #endregion

    #region Functions

    protected void SetDialogLocalizedCaption(string caption)
    {
        var gTopCenter = transform.FindChild("Panel/TU").gameObject;
        var label = gTopCenter.transform.FindChild("TopLabel").GetComponent<Text>();
        // A null or empty caption hides the top label panel.
        bool showTop = !string.IsNullOrEmpty(caption);
        if (showTop)
        {
            label.text = caption;
            // Moved to last sibling so it draws above the other Panel children.
            gTopCenter.transform.SetSiblingIndex(gTopCenter.transform.parent.childCount-1);
        }

        gTopCenter.SetActive(showTop);
    }

    public void SetDialogPivot(float pivotX, float pivotY)
    {
        RectTransform rTransform = GetComponent<RectTransform>();
        rTransform.pivot = new Vector2(pivotX, pivotY);
    }
    
    public void SetDialogScale(float scaleX, float scaleY)
    {
        RectTransform rTransform = GetComponent<RectTransform>();
        rTransform.localScale = new Vector3(scaleX, scaleY, 1);
    }

    public void SetDialogSize(float sizeX, float sizeY)
    {
        RectTransform rTransform = GetComponent<RectTransform>();
        float screenWidth =  Screen.width / rTransform.localScale.x;
        float screenHeigth = Screen.height / rTransform.localScale.y;

        // Values below 10 are fractions of the screen and larger ones are pixels, e.g. 0.5 on a
        // 1920-wide screen at scale 1 gives 960.
        float width = sizeX < 10 ? screenWidth* sizeX : sizeX / rTransform.localScale.x;
        float height = sizeY < 10 ? screenHeigth * sizeY : sizeY / rTransform.localScale.y;

        // Leftover space is split by pivot, e.g. 960 spare with pivot 0.5 gives offsetMin.x 480
        // and offsetMax.x -480.
        float offsX = (screenWidth - width) * (rTransform.pivot.x);
        float offsXMax = -(screenWidth - width) * (1.0f - rTransform.pivot.x);
        float offsY = (screenHeigth - height) * (rTransform.pivot.y);
        float offsYMax = -(screenHeigth - height) * (1.0f - rTransform.pivot.y);

        rTransform.offsetMin = new Vector2(offsX, offsY);
        rTransform.offsetMax = new Vector2(offsXMax, offsYMax);
    }

    public void SetDialogPos(float posX, float posY)
    {
        RectTransform rTransform = GetComponent<RectTransform>();

        float screenWidth = Screen.width / rTransform.localScale.x;
        float screenHeigth = Screen.height / rTransform.localScale.y;

        // Below 10 is a screen fraction: the scale cancels, so 0.25 on a 1920-wide screen gives x
        // 480.
        float x = posX < 10 ? screenWidth * rTransform.localScale.x * posX : posX;
        float y = posY < 10 ? screenHeigth * rTransform.localScale.y * posY : posY;
        rTransform.anchoredPosition = new Vector2(x, y);
    }

    #endregion

    #region Show and Hide

    public override void Show(bool show = true)
    {
        // Returning early stops repeat calls from replaying sounds or stacking dimmer state.
        if (gameObject.activeSelf == show) {
            return;
        }
        if (Game.timeLine != null) {
            Game.timeLine.StopAdvancingTime();
        }
        gameObject.SetActive(show);

        // Hiding turns camera drag and zoom back on in case OnPointerDown turned them off.
        if (!show && StationCameraController.Instance != null)
        {
            StationCameraController.Instance.SetDragAndZoomEnabled(true);
        }

        if (_modal)
        {
            if(show) {
                Game.soundManager.PlayUISound(ESoundUI.ShowDialog);
                // The dimmer is activated and deactivated with this dialog as its key.
                UIManager.instance.Dimmer.Activate(this);
            }
            else {
                Game.soundManager.PlayUISound(ESoundUI.CloseDialog);
                UIManager.instance.Dimmer.Deactivate(this);
            }
        }
    }

    public void OnPointerDown()
    {
        if (_pointerEntered)
            return;

        if (StationCameraController.Instance != null)
        {
            // Stops pointer presses on the dialog from also dragging or zooming the station
            // camera.
            StationCameraController.Instance.SetDragAndZoomEnabled(false);
        }

    }

    public void OnPointerUp()
    {
        if (_pointerEntered)
            return;

        if (StationCameraController.Instance != null)
        {
            StationCameraController.Instance.SetDragAndZoomEnabled(true);
        }

    }

    public void OnCloseButtonClicked()
    {
        if (OnClose != null) {
            OnClose();
        }
    }

    public virtual void OnCloseAction()
    {
        // Hides before raising OnHide, so handlers see the dialog inactive.
        Show(false);
        if (OnHide != null) {
            OnHide();
        }
    }

    #endregion
}

/// <summary>
/// Settings each dialog type returns from Customize for Create to apply.
/// </summary>
public class DialogCustomize {
    public string caption;
    public bool closeButton = true;
    public bool modal = true;
    public bool showBG = true;

    public DialogCustomize(string caption = "") {
        this.caption = caption;
    }
}
