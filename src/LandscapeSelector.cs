/*
 * Serializable list pairing each landscape type with the prefab to use for it.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LandscapeSelector
{
    public List<LandscapeData> landscapes;
}

[System.Serializable]
public class LandscapeData
{
    public ENpcAreaLandscape landscapeType;
    public GameObject landscapePrefab;
}
