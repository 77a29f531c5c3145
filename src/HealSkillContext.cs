/*
 * Serializable heal tuning: a base speed and its per-level gain, plus base and per-level instant
 * HP restore for the ability.
 */
using System;
using UnityEngine;

[Serializable]
public class HealSkillContext : BaseSkillContext<HealSkillLevelModifier>
{
    [Header("Heal skill values")] 
    public float baseHealSpeed = 3;
    public float healSpeedAmountPerLevel = 0.5f;
    
    [Header("Heal ability properties")] 
    public float baseInstantRestoreHP = 30;
    public float instantRestoreHPPerLevel = 5;
}
