/*
 * Inspector data for grid items: base health, fire and hit damage multipliers limited to 0–5, and
 * explosion settings.
 */
using System;
using UnityEngine;

[Serializable]
public class GridItemContext : ItemContext
{
    [Header("GridItem data")]
    public float baseHp;
    [Range(0.0f, 5.0f)]
    public float flammability;
    [Range(0.0f, 5.0f)]
    public float fragility;

    public bool explosive;
    public PrefabRef explosionEffect;
    public float explosiveDamage = 20f;
}
