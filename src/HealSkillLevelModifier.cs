/*
 * Per-level heal values. maxHealHpCoefficient defaults to 1, which is the patient's full base HP.
 */
using System;
using UnityEngine;

[Serializable]
public class HealSkillLevelModifier : BaseSkillLevelModifier
{
    public float healingSpeed;
    public float medkitBaseHp;
    
    [Header("Heal ability modifiers")]
    public float instantRestoreHp;
    public float maxHealHpCoefficient = 1f;
}
