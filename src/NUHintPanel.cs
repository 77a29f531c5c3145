/*
 * Shows a tutorial hint as a panel with pageable text, an optional image and an optional arrow
 * pointing at a target. After Init, the holder's trigger decides placement. Button2D anchors the
 * panel at panelOffset and aims the arrow at a UI element, while InteractiveObject follows a world
 * object through the main camera every frame. Next and previous buttons move through the holder's
 * hint list, and the text is refreshed when the language changes. Because of ExecuteInEditMode,
 * Update also runs in the editor, where the Button2D anchor is not forced.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class NUHintPanel : NUBaseObject, ILocalized
{
    public Tutorial Tutorial { get; private set; }
    public Text hintText;
    public Text hintCaption;
    public GameObject hintPanel;
    public Image hintImage;
    public Button closeButton;
    public Button next;
    public Button prev;

    private GameObject _referencedObject;
    private GameObject _arrowTargetObject;

    public RectTransform arrow;
    public RectTransform center;
    public RectTransform finish;

    private RectTransform _rectTransform;
    private int _textIndex;
    /// <summary>
    /// Whether the sibling index has been set since the last Init. It makes the reordering in
    /// UpdatePosition happen once per hint.
    /// </summary>
    private bool _isSiblingSet;

    [UsedImplicitly]
    void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        // Listeners are cleared before adding, so each button calls only its own handler, and only
        // once.
        next.onClick.RemoveAllListeners();
        next.onClick.AddListener(OnNextClick);

        prev.onClick.RemoveAllListeners();
        prev.onClick.AddListener(OnPrevClick);
        LocalizationHelper.RegisterLocalized(this);
    }

    public void Init(Tutorial tutorial, GameObject referencedObject, GameObject arrowTargetObject)
    {
        Tutorial = tutorial;
        _textIndex = 0;
        _isSiblingSet = false;

        _referencedObject = referencedObject;
        _arrowTargetObject = arrowTargetObject;

        arrow.gameObject.SetActive(_arrowTargetObject != null);
        // Init needs a non-null tutorial, because CheckButtons, UpdatePanel and the close-button
        // check read its holder without a guard.
        UpdatePosition(true);
        CheckButtons();
        UpdatePanel();
        // Only the No and InfoRequired hint types get a close button.
        closeButton.gameObject.SetActive(tutorial.holder.hintType == EHintType.No || tutorial.holder.hintType == EHintType.InfoRequired);
    }



    void OnNextClick()
    {
        _textIndex++;
        CheckButtons();
        UpdatePanel();
    }

    void OnPrevClick()
    {
        _textIndex--;
        CheckButtons();
        UpdatePanel();
    }

    private void CheckButtons()
    {
        next.gameObject.SetActive(Tutorial.holder.hints.Count > 1);
        prev.gameObject.SetActive(Tutorial.holder.hints.Count > 1);

        // Next and prev are visible only when there are two or more hints. Their interactable
        // states keep _textIndex in range. For example, with 3 hints at index 2 only prev can be
        // clicked.
        next.interactable = Tutorial.holder.hints.Count > _textIndex + 1;
        prev.interactable = _textIndex > 0;
    }

    private void UpdatePanel()
    {
        hintCaption.text = "Hint:".Localize(ELCategory.Tutorial);
        if (Tutorial.holder.hints.Count > 0)
        {
            HintData hint = Tutorial.holder.hints[_textIndex];

            if (hint != null)
            {
                hintText.text = hint.text.Localize(ELCategory.Tutorial);
                // A hint without an image hides the image area, but its previous sprite stays
                // assigned.
                if (hint.image != null)
                {
                    hintImage.sprite = hint.image;
                }
                hintPanel.gameObject.SetActive(hint.image != null);
            }
        }
    }

    void Update()
    {
        if (Tutorial != null)
        {
            switch (Tutorial.holder.trigger)
            {
                case EHintTrigger.Button2D:
                    // Passing Application.isPlaying as forcePosition reapplies the Button2D anchor
                    // only in play mode.
                    UpdatePosition(Application.isPlaying);
                    break;
                case EHintTrigger.InteractiveObject:
                    if (_referencedObject != null)
                    {
                        UpdatePosition(Application.isPlaying);
                    }
                    break;
            }
        }
    }

    private void UpdatePosition(bool forcePosition = true)
    {
        if (Tutorial == null || Tutorial.holder == null)
            return;

        switch (Tutorial.holder.trigger)
        {
            case EHintTrigger.Button2D:
                if (forcePosition)
                {
                    SetPosition(Tutorial.holder.panelOffset);
                }
                if (_arrowTargetObject != null)
                {
                    SetArrow2D(_arrowTargetObject.GetComponent<RectTransform>());
                    // This runs once per Init and only at runtime. The panel is placed right after
                    // the top-level branch that contains the target, so it draws above it.
                    if (Application.isPlaying && UIManager.IsAlive && !_isSiblingSet)
                    {
                        int rootIndex = UIManager.instance.HintManager.GetRootIndex(_arrowTargetObject.transform);
                        transform.SetSiblingIndex(rootIndex + 1);
                        _isSiblingSet = true;
                    }
                }
                break;
            case EHintTrigger.InteractiveObject:
                if (Camera.main != null)
                {
                    // For world-object hints the panel is moved first among its siblings, so the
                    // other UI draws over it.
                    transform.SetAsFirstSibling();
                    if (_referencedObject != null)
                    {
                        // Viewport coordinates run from 0 to 1 across the camera view, and
                        // SetPosition uses them directly as anchors.
                        Vector2 position = Camera.main.WorldToViewportPoint(_referencedObject.transform.position + Tutorial.holder.objectOffset);
                        SetPosition(position);
                    }
                    if (_arrowTargetObject != null)
                    {
                        SetArrow(_arrowTargetObject.transform.position);
                    }
                }
                break;
        }
    }

    private void SetPosition(Vector2 position)
    {
        // Equal min and max anchors with a zero anchoredPosition pin the panel to that normalized
        // point of its parent; for example, (0.5, 0.5) is the parent's center.
        _rectTransform.anchorMin = position;
        _rectTransform.anchorMax = position;
        _rectTransform.anchoredPosition = new Vector2();
    }

    private void SetArrow2D(RectTransform uiTransform)
    {
        if (!arrow.gameObject.activeSelf)
            return;

        if (uiTransform != null)
        {
            finish.transform.position = uiTransform.transform.position;

            // The arrow's length is measured in world units and divided by the canvas scale factor
            // to get canvas units. For example, a distance of 300 at scale 1.5 gives a height of
            // 200. The value 0.3 is used when UIManager is not alive.
            float scaleFactor = 0.3f;
            if (UIManager.IsAlive)
            {
                scaleFactor = UIManager.instance.MainCanvas.scaleFactor;
            }

            Vector3 diff = finish.transform.position - center.transform.position;

            if (scaleFactor > 0)
            {
                arrow.SetHeight(diff.magnitude / scaleFactor);
            }
            Vector3 direction = diff.normalized;
            // Vector2.Angle is unsigned, from 0 to 180 measured from up, so the sign is flipped
            // for targets to the right. A target straight to the right gives 90 and a z rotation
            // of -90, which points the arrow's up axis at the target.
            float angle = Vector2.Angle(Vector2.up, direction.normalized);
            int sign = Vector2.Dot(Vector2.right, direction) > 0 ? -1 : 1;
            arrow.eulerAngles = new Vector3(0, 0, angle * sign);
        }
        else
        {
            Debug.LogWarning("Rect transform is null. Maybe you set wrong properties in holder?");
        }
    }

    private void SetArrow(Vector3 worldPos)
    {
        if (!arrow.gameObject.activeSelf)
            return;

        // The target's screen point, with z dropped, becomes the finish marker's position. The
        // length and angle then follow the same steps as SetArrow2D.
        Vector3 diff = Camera.main.WorldToScreenPoint(worldPos);
        diff.z = 0;
        finish.transform.position = diff;
        diff = finish.transform.position - center.transform.position;

        float scaleFactor = 0.3f;
        if (UIManager.IsAlive)
        {
            scaleFactor = UIManager.instance.MainCanvas.scaleFactor;
        }

        if (scaleFactor > 0)
        {
            arrow.SetHeight(diff.magnitude / scaleFactor);
        }
        Vector3 direction = diff.normalized;
        float angle = Vector2.Angle(Vector2.up, direction.normalized);
        int sign = Vector2.Dot(Vector2.right, direction) > 0 ? -1 : 1;
        arrow.eulerAngles = new Vector3(0, 0, angle * sign);
    }

    public override void Show(bool showState = true)
    {
        gameObject.SetActiveOnce(showState);
    }

    public void LocalizationChanged()
    {
        UpdatePanel();
    }

    [UsedImplicitly]
    void OnDestroy()
    {
        LocalizationHelper.UnregisterLocalized(this);
    }
}
