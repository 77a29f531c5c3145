/*
 * Per-level bow values that add poison damage and target speed reduction factors to the weapon
 * skill modifiers.
 */
using System;
using UnityEngine;

[Serializable]
public class BowSkillLevelModifiers : BaseWeaponSkillLevelModifier
{
    [Header("Ability modifiers")]
    public float abilityPoisonDamageAmplifier;
    public float abilityTargetSpeedReductionCoefficient;
}
