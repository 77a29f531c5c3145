/*
 * Inspector-tuned revolver settings: the shared per-level weapon values plus base and per-level
 * range amplifiers for the revolver ability.
 */
using System;
using UnityEngine;

[Serializable]
public class RevolverSkillContext : WeaponSkillContext<RevolverSkillLevelModifier>
{
    [Header("Revolver Ability properties")]
    public float abilityBaseRangeDistanceApmplifier = 1f;
    public float abilityRangeDistancePerLevelApmplifier = 1f;
}
