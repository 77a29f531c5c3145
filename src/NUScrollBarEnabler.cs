/*
 * Shows the scrollbar only while the content is taller than its container. The layout callback
 * computes the flag, and Update switches the scrollbar's active state only when it differs from
 * that flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class NUScrollBarEnabler : MonoBehaviour
{
    [SerializeField] private RectTransform container;
    [SerializeField] private RectTransform content;
    [SerializeField] private Scrollbar scrollbar;

    private bool enableScrollbar;

    // Update is called once per frame
    void Update() {
        if (enableScrollbar != scrollbar.gameObject.activeSelf)
        {
            scrollbar.gameObject.SetActive(enableScrollbar);
        }
    }

    void OnRectTransformDimensionsChange()
    {
        // Recomputed only when this object's RectTransform changes size; equal heights hide the
        // scrollbar.
        enableScrollbar = container.rect.height < content.rect.height;
    }
}
