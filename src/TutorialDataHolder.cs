/*
 * Unity component holding the list of tutorials, plus HintData, a serializable hint made of
 * multiline text and a sprite.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialDataHolder : MonoBehaviour
{
    public List<TutorialHolder> tutorialList;
}

[System.Serializable]
public class HintData
{
    [Multiline]
    public string text;
    public Sprite image;
}
