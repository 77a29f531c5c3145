/*
 * Per-level rifle entry that adds an ability damage boost coefficient to the shared weapon stats.
 */
using System;
using UnityEngine;

[Serializable]
public class RifleSkillLevelModifiers : BaseWeaponSkillLevelModifier
{
    [Header("Rifle ability modifiers")]
    public float abilityDamageBoostCoefficient;
}
