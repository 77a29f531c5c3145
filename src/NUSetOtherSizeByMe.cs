/*
 * Resizes another RectTransform to this rect's size times per-axis multipliers, each optionally
 * clamped to a reference rect's size, every time this rect's dimensions change.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUSetOtherSizeByMe : MonoBehaviour
{
    public RectTransform other;
    public RectTransform widthClampBy;
    public RectTransform heightClampBy;
    public bool setWidth = true;
    public bool setHeight = true;
    public float widthMultiplier = 1;
    public float heightMultiplier = 1;

    [UsedImplicitly]
    void OnRectTransformDimensionsChange()
    {
        var rectTransform = (RectTransform)transform;
        // Rect is a struct, so this is a local copy; an axis that is switched off keeps the other
        // rect's current size.
        var otherRect = other.rect;

        if (setWidth)
        {
            otherRect.width = rectTransform.rect.width * widthMultiplier;
            if (widthClampBy != null)
                otherRect.width = Mathf.Clamp(otherRect.width, 0, widthClampBy.rect.width);
        }
        
        if (setHeight)
        {
            otherRect.height = rectTransform.rect.height * heightMultiplier;
            if (heightClampBy != null)
                otherRect.height = Mathf.Clamp(otherRect.height, 0, heightClampBy.rect.height);
        }

        // sizeDelta equals the rect size only when the other rect's anchors are not stretched.
        other.sizeDelta = new Vector2(otherRect.width, otherRect.height);
    }
}
