/*
 * Inspector-tuned per-level weapon values shared by every weapon skill context. WeaponSkill reads
 * only maxAllowedShootingRange from it, at init.
 */
using System;
using UnityEngine;

[Serializable]
public class WeaponSkillContext<TWeaponModifier> : BaseSkillContext<TWeaponModifier>
    where TWeaponModifier : BaseWeaponSkillLevelModifier
{
    [Header("Basic Weapon skill properties")]
    public float rangeApmlifierPerLevel = 0.6f;
    public float criticalDamageChanceCoefPerLevel = 0.025f;
    public float damageCoefficientPerLevel = 0.05f;
    public float maxAllowedShootingRange = 30;
    public float shotTimeModifierPerLevel = 0.15f;
}
