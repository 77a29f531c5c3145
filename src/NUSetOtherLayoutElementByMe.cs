/*
 * Copies this object's rect size plus fixed offsets into another LayoutElement's preferred width
 * and height, each of which can be capped. It runs whenever this rect changes size and when the
 * component is enabled, then forces the canvases to update.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUSetOtherLayoutElementByMe : MonoBehaviour
{
    public LayoutElement element;
    public float addWidth;
    public float addHeight;
    public float maxWidth;
    public float maxHeight;
    public bool setWidth = true;
    public bool setHeight = true;

    [UsedImplicitly]
    void OnRectTransformDimensionsChange()
    {
        var rect = (RectTransform)transform;
        if (setWidth)
        {
            float width = rect.rect.width + addWidth;
            // A max of 0.0001 or less means no cap. Example: width 300 plus addWidth 20 with
            // maxWidth 250 gives 250.
            if (maxWidth > 0.0001f)
                width = Mathf.Clamp(width, 0, maxWidth);

            element.preferredWidth = width;
        }

        if (setHeight)
        {
            float height = rect.rect.height + addHeight;
            if (maxHeight > 0.0001f)
                height = Mathf.Clamp(height, 0, maxHeight);

            element.preferredHeight = height;
        }

        // Rebuilds the canvases now, so layouts that use the new preferred sizes update in the
        // same frame.
        Canvas.ForceUpdateCanvases();
    }

    [UsedImplicitly]
    protected void Awake()
    {
    }

    [UsedImplicitly]
    protected void OnEnable()
    {
        OnRectTransformDimensionsChange();
    }

    [UsedImplicitly]
    protected void OnDisable()
    {
    }
}
