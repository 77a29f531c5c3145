/*
 * Inspector-tuned TNT settings: the shared per-level weapon values plus effect radius, throw
 * distance and enemy attack range numbers for the ability.
 */
using System;
using UnityEngine;

[Serializable]
public class TntSkillContext : WeaponSkillContext<TntSkillLevelMovifier>
{
    [Header("Ability advanced properties")]
    public float abilityBaseEffectRadius = 3;
    public float abilityEffectRadiusPerLevelAmplifier = 0.5f;
    public float abilityThrowDistancePerLevelAmplifier = 0.5f;
    public float abilityEnemyAttackRangePerLevelModifier = 0.038f;
}
