/*
 * Serializable driving skill settings: a minimap scale range and a booster cooldown factor, shown
 * under inspector headers.
 */
using System;
using UnityEngine;

[Serializable]
public class DrivingSkillContext : BaseSkillContext<DrivingSkillLevelModifier>
{
    [Header("MiniMap")]
    public float miniMapMinScalelRange = 10 * 0.01f;
    public float miniMapMaxScaleRange = 2 * 0.01f;
    [Header("FAF Cooldown")]
    public float maxCoolDownTimeFactor = 1;
}
