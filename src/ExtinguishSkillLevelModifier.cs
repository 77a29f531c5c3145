using System;
using UnityEngine;

/// <summary>
/// One entry per level; a fire coefficient of 1 means no protection.
/// </summary>
[Serializable]
public class ExtinguishSkillLevelModifier : BaseSkillLevelModifier
{
    public float extinguishSpeed;

    [Header("Extinguish ability values")]
    public float abilityExtinguishSpeedCoefficient;
    public float fireDamageDecreaseCoefficient = 1f;
}
