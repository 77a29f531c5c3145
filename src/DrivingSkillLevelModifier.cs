/*
 * Per-level driving values read by DrivingSkill. Both reduction coefficients default to 1, meaning
 * no reduction.
 */
using System;
using UnityEngine;

[Serializable]
public class DrivingSkillLevelModifier : BaseSkillLevelModifier
{
    [Header("Driving skill modifier")]
    public float FAFRechargeTimeCoefficient;
    [Obsolete]
    public float miniMapScaleFactor;
    public float damageReductionCoefficient = 1;
    public float breakageProbabilityReductionCoefficient = 1;
}
