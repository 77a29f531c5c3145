/*
 * Inspector-tuned rifle settings: the shared per-level weapon values plus a base and a per-level
 * damage boost for the rifle ability.
 */
using System;
using UnityEngine;

[Serializable]
public class RifleSkillContext : WeaponSkillContext<RifleSkillLevelModifiers>
{
    [Header("Rifle Ability properties")]
    public float abilityBaseDamageBoostCoefficient = 2;
    public float abilityDamageBoostCoefficientPerLevel = 0.1f;
}
