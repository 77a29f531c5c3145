using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// While enabled, the colors of the UI graphics on its object and below are multiplied by tint;
/// disabling it gives them back the colors they had.
/// </summary>
public class TintEffect : MonoBehaviour
{
    public Color tint = new Color(0.5f, 0.5f, 0.5f, 1f);

    private readonly List<KeyValuePair<Graphic, Color>> _originalColors = new List<KeyValuePair<Graphic, Color>>();

    private void OnEnable()
    {
        _originalColors.Clear();
        foreach (Graphic graphic in GetComponentsInChildren<Graphic>(true))
        {
            _originalColors.Add(new KeyValuePair<Graphic, Color>(graphic, graphic.color));
            graphic.color = graphic.color * tint;
        }
    }

    private void OnDisable()
    {
        foreach (KeyValuePair<Graphic, Color> pair in _originalColors)
        {
            if (pair.Key != null)
            {
                pair.Key.color = pair.Value;
            }
        }
        _originalColors.Clear();
    }
}
