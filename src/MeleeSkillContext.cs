/*
 * Inspector-tuned melee settings: the shared per-level weapon values plus stun damage and stun
 * duration numbers for the melee ability.
 */
using System;
using UnityEngine;

[Serializable]
public class MeleeSkillContext : WeaponSkillContext<MeleeSkillLevelModifier>
{
    [Header("Melee ability properties")]
    public float abilityStunAdditionalDamagePerLevel = 2;
    public float abilityBaseStunEffectTimePerLevel = 3;
    public float abilityStunEffectTimePerLevel = 0.5f;
}
