/*
 * Serializable fix tuning: per-level speed growth, a starting maximum fix coefficient, a base
 * speed and a per-level ability amount coefficient.
 */
using System;
using UnityEngine;

[Serializable]
public class FixSkillContext : BaseSkillContext<FixSkillLevelModifier>
{	
    [Header("Fix skill properties")]
    public float fixSpeedGrowByLevelCoefficient = 0.75f;
    public float startMaxFixCoefficient = 0.5f;
    public float baseFixSpeed = 3;

    [Header("Fix ability properties")] 
    public float abilityFixAmountCoefficientPerLevel = 0.03f;
}
