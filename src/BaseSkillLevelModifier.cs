/*
 * Per-level base values for ability reload time and active time, extended by skill-specific
 * modifier classes.
 */
using System;
using UnityEngine;

[Serializable]
public class BaseSkillLevelModifier
{
    [Header("Base ability modifiers")]
    public float abilityReloadTime;
    public float abilityActiveTime;
}
