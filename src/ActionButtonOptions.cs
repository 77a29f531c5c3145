/*
 * Bundles button display values: three flags, four colors, a background sprite and a UI Image fill
 * method, copied as one struct.
 */
using UnityEngine;
using UnityEngine.UI;


public struct ActionButtonOptions
{
    public bool setMainIconColor;
    public bool isBackgroundEnabled;
    public bool isCancelCommand;

    public Color mainIconColor;
    public Color foregroundColor;
    public Color backgroundColor;
    public Color disabledBackgroundColor;

    public Sprite backgroundSprite;

    public Image.FillMethod fillMethod;
}
