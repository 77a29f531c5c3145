/*
 * Per-level TNT entry that adds ability throwing range, effect radius and enemy attack range
 * values to the shared weapon stats.
 */
using System;
using UnityEngine;

[Serializable]
public class TntSkillLevelMovifier : BaseWeaponSkillLevelModifier
{
    [Header("TNT ability modifiers (Smoke grenade)")]
    public float abilityThrowingRangeAmplifier;
    public float abilityEffectRadiusAmplifier;
    public float abilityEnemyAttackRangeModifier;
}
