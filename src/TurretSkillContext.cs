/*
 * Inspector-tuned turret settings: per-level radius and reload values, the reload ability's start
 * and per-level coefficients, and the fixed maximum splash radius that TurretSkill copies at init.
 */
using System;
using UnityEngine;

[Serializable]
public class TurretSkillContext : WeaponSkillContext<TurretWeaponSkillLevelModifier>
{
    [Header("Skill values and modifiers")]
    public float radiusApmlifierPerLevelValue = 0.3f;
    public float strengthReloadTimeCoefficient = 0.02f;

    [Header("Ability values")]
    public float abilityStartReloadTimeCoefficient = 1.5f;
    public float abilityReloadTimeCoefficientPerLevel = 0.05f;

    [Header("Constants")]
    public float turretMaxAllowedSplashRadius = 8;
}
