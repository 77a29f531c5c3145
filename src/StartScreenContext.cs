/*
 * Authored content for the start and loading screens: advice lines, loading images with
 * descriptions, logos with their display curve and time, and credits. StartScreenLoader reads it
 * from a prefab.
 */
using System;
using UnityEngine;

public class StartScreenContext : MonoBehaviour
{
    public string[] adviceList;
    public AsyncLoadImage[] imageArray;
    public float showTime;
    public AnimationCurve screenLogoCurve;
    public ScreenLogo[] screenLogoArray;
    [Multiline]
    public string credits;
}

[Serializable]
public class AsyncLoadImage
{
    [NonLocalizable] public string name;
    public Sprite sprite;
    [Multiline] public string description = "Description";
}

[Serializable]
public class ScreenLogo
{
    [NonLocalizable] public string name;
    public Sprite sprite;
}
