/*
 * Serializable potion data that Potion copies at init: a set of effect flags, the active time and
 * the boost value for each stat.
 */
using System;
using UnityEngine;

[Serializable]
public class PotionContext : ItemContext
{
    [EnumFlag] public EConsumableType potionType;
    public float activeTime;

    [Header("Potion values")] 
    public int strength;
    public int willpower;
    public int agility;
    public int intellect;
    public float evasion;
    public float resistance;
    public float hitPoints;
    public float moralePoints;
    public float abilityReloadModifier;
}
