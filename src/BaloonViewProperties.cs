/*
 * Value struct grouping text display settings: font size, offset, three colors, duration and
 * pop-up speed, and background, shadow and outline toggles.
 */
using UnityEngine;


public struct BaloonViewProperties
{
    public int fontSize;
    public Vector3 offset;
    public Color fontColor;
    public Color shadowColor;
    public Color outlineColor;
    public float duration;
    public float popUpSpeed;
    public bool drawBackground;
    public bool drawShadow;
    public bool drawOutline;
}
