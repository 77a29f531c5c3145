/*
 * Per-level weapon stat entry: damage and shooting-time multipliers default to 1, meaning no
 * change, while the additive bonuses default to 0.
 */
using System;
using UnityEngine;

[Serializable]
public class BaseWeaponSkillLevelModifier : BaseSkillLevelModifier
{
    [Header("Base weapon modifiers")]
    public float rangeIncreaseValue;
    public float criticalDamageChance;
    [Range(0, 10)]
    public float accuracyAmplifier;
    public float damageCoefficient = 1;
    public float shootingTimeModifier = 1;
}
