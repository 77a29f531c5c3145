/*
 * Per-level data for the leadership skill: morale growth boost, effect radius and instant morale
 * restore count.
 */
using System;
using UnityEngine;


[Serializable]
public class LeadSkillLevelModifier : BaseSkillLevelModifier
{
    [Header("Leadership skill modifiers")]
    public float moraleGrowBoostCoefficient;
    public float leadershipEffectRadius;

    [Header("Leadership ability modifiers")]
    public float abilityInstantMoraleRestoreCount;
}
