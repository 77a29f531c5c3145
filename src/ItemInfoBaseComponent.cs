/*
 * A pooled UI cell that shows one text value with a localized tooltip. Draw copies every display
 * setting from DrawOptions. The pool hooks move the cell back to its parent's origin or far out of
 * view, and never deactivate it.
 */
using UnityEngine;

using Text = UnityEngine.UI.Text;

public class ItemInfoBaseComponent : MonoBehaviour, IPoolable
{
    public NUToolTip tooltip;
    public Text text;

    public void Draw(DrawOptions options)
    {
        text.text = options.value;
        text.alignment = options.textAligment;
        text.color = options.textColor;

        tooltip.enabled = options.enableTooltip;
        tooltip.text = options.tooltipText;
        tooltip.isLocalized = true;
    }

    public void OnGet()
    {
        gameObject.transform.localPosition = Vector3.zero;
    }

    public void OnRetain()
    {
        // The cell is parked at (-3000, -3000) while it waits in the pool, rather than being
        // hidden.
        gameObject.transform.localPosition = new Vector3(-3000, -3000);
    }
}
