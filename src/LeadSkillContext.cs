/*
 * Serializable leadership tuning. The effect update interval is limited to 0.5–2 in the inspector
 * and is copied into LeadSkill at init. The rest are morale boost, effect radius and ability
 * restore values.
 */
using System;
using UnityEngine;

[Serializable]
public class LeadSkillContext : BaseSkillContext<LeadSkillLevelModifier>
{
    [Range(0.5f, 2f)]
    public float effectUpdateTime = 1;
    
    [Header("Morale boost values")]
    public float moraleBoostCoefficientPerLevel = 0.03f;
    public float baseLeadershipEffectRadius = 1.5f;
    public float effectRadiusAmplifierPerLevel = 0.3f;
    
    [Header("Leadership ability properties")] 
    public float abilityBaseInstantMoraleRestoreCount = 30;
    public float abilityInstantMoraleRestorePerLevel = 10;
}
