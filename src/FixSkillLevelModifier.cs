/*
 * Per-level repair values read by FixSkill. With the default kit HP of 0, CanFix refuses every
 * target.
 */
using System;
using UnityEngine;

[Serializable]
public class FixSkillLevelModifier : BaseSkillLevelModifier
{
    public float repairKitBaseHp;
    [Header("Ability values")]
    public float abilityFixAmountCoefficient;
    [Header("Fix skill modifiers")]
    public float maxFixHpCoefficient = 1f;
    public float fixSpeedSkillValue = 1f;
}
