/*
 * Scene component holding the arrays of station and action scene contexts. It also holds default
 * descriptions for five NPC groups, each as a short line and a multiline long text, with key-like
 * strings as their initial values.
 */
using UnityEngine;

[System.Serializable]
public class GameSceneContextListHolder : MonoBehaviour
{
    public GameSceneContext[] stationScenesArray;
    public GameSceneContext[] actionScenesArray;

    [Header("Default NPC description:")]
    public string civilDescrShort = "civilDescrShort";
    [Multiline]
    public string civilDescr = "civilDescr";
    public string nativesDescrShort = "nativesDescrShort";
    [Multiline]
    public string nativesDescr = "nativesDescr";
    public string banditsDescrShort = "banditsDescrShort";
    [Multiline]
    public string banditsDescr = "banditsDescr";
    public string unionsDescrShort = "unionsDescrShort";
    [Multiline]
    public string unionsDescr = "unionsDescr";
    public string confDescrShort = "confDescrShort";
    [Multiline]
    public string confDescr = "confDescr";
}
