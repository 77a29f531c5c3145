/*
 * Per-level revolver entry that adds ability range, a damage multiplier (default 2) and a crit
 * chance bonus (default 0.5) to the shared weapon stats.
 */
using System;
using UnityEngine;

[Serializable]
public class RevolverSkillLevelModifier : BaseWeaponSkillLevelModifier
{
    [Header("Revolver ability modifiers")]
    public float abilityRangeDistanceAmplifier;
    public float abilityDamageCoefficienf = 2f;
    public float abilityCriticalChanceAmplifier = 0.5f;
}
