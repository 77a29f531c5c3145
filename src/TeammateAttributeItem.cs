/*
 * Holds an attribute row's caption text, value text and tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeammateAttributeItem : MonoBehaviour
{
    public Text attributeCaption;
    public Text attributeValue;
    public NUToolTip attributetooltip;
}
