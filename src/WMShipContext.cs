/*
 * Serializable settings for one ship type: WMShip reads its speed and fade distance, and
 * WMShipView reads its prefab.
 */
using UnityEngine;

[System.Serializable]
public class WMShipContext
{
    public string Name;
    public EWMShipType type;
    public GameObject pref;
    public float speed = 0.1f;
    [Range(0, 1)]
    public float probability = 1.0f;

    public float alphaEffectDistance = 2.0f;

    public WMShipContext()
    {
    }
}
