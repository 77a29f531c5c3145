/*
 * Inspector-tuned bow settings: the shared per-level weapon values plus poison damage and target
 * slowdown numbers for the bow ability.
 */
using System;
using UnityEngine;

[Serializable]
public class BowSkillContext : WeaponSkillContext<BowSkillLevelModifiers>
{

    [Header("Bow ability values")]
    public float baseAbilityPoisonDamage = 20;
    public float abilityPoisonDamagePerLevel = 3;
    public float abilityTargetSpeedReductionMinCoefficient = 0.5f;
}
