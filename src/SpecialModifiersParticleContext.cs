/*
 * Holds the particle prefabs for sparks, wheel dust, horse dust and four kinds of surface hit,
 * together with the emission frequencies for the first three. Each prefab is paired with a string
 * field that has the Uri suffix.
 */
using UnityEngine;

[System.Serializable]
public class SpecialModifiersParticleContext : BaseSpecialModifiersContext
{
    public GameObject sparks;
    public float maxSpeedSparksFrequency = 0.01f;
    /// <summary>
    /// HideInInspector only hides a field from the inspector. A public field like this one is still
    /// serialized, so its value is kept even though designers cannot see it.
    /// </summary>
    [HideInInspector]
    public string sparksUri = string.Empty;

    public GameObject wheelsDust;
    public float underWheelsDustFrequency = 0.1f;
    [HideInInspector]
    public string wheelsDustUri = string.Empty;

    public float horseDustFrequency = 0.8f;
    public GameObject horseDust;
    [HideInInspector]
    public string horseDustUri = string.Empty;

    public GameObject sandHit;
    [HideInInspector]
    public string sandHitUri = string.Empty;

    public GameObject woodHit;
    [HideInInspector]
    public string woodHitUri = string.Empty;

    public GameObject metalHit;
    [HideInInspector]
    public string metalHitUri = string.Empty;

    public GameObject concreteHit;
    [HideInInspector]
    public string concreteHitUri = string.Empty;
}
