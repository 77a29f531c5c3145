/*
 * Per-level melee entry that adds an ability damage amplifier and a stun time to the shared weapon
 * stats.
 */
using System;
using UnityEngine;

[Serializable]
public class MeleeSkillLevelModifier : BaseWeaponSkillLevelModifier
{
    [Header("Melee ability")]
    public float abilityAdditionalDamageAmplifier;
    public float abilityStunEffectTime;
}
