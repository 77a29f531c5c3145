/*
 * Holds references to the UI parts of one perk entry (name, icon, background, description, values
 * and tooltip) for other code to fill in; it has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class PerkItemController : MonoBehaviour
{
    public Text perkName;
    public Image icon;
    public Image iconbg;
    public Text perkDescription;
    public Text perkValues;

    public NUToolTip tooltip;
}
