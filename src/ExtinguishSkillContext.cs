using System;
using UnityEngine;

/// <summary>
/// Serialized so designers can set these values in the inspector.
/// </summary>
[Serializable]
public class ExtinguishSkillContext : BaseSkillContext<ExtinguishSkillLevelModifier>
{
    [Header("Extinguish skill properties")]
    public float extinguishSpeedIncreasePerLevel = 0.5f;
    public float baseExtinguishSpeed = 6;
    public float minFireAcceptCoefficient = 0.5f;

    [Header("Extinguish ability properties")]
    public float baseAbilityExtinguishSpeedCoefficient = 0.1f;
    public float abilityExtinguishSpeedCoefficientPerLevel = 0.03f;
}
