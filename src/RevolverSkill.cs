/*
 * Revolver weapon skill in the Agility group. On init and on each level change, it gives the level
 * modifier to the revolver ability and then caches the base weapon stats. Its range, damage and
 * crit getters add the ability's bonuses on top while the ability is active.
 */
using UnityEngine;

public class RevolverSkill : WeaponSkill<RevolverSkillContext, RevolverSkillLevelModifier, RevolverSkillContextHolder, RevolverAbility>
{
    public override string StorageUri { get { return "RevolverSkill"; } }
    
    public override float RangeDistanceAmplifier { get { return baseRangeDistanceAmplifier + (SkillAbility.IsAbilityActive ? SkillAbility.AbilityRangeDistanceAmplifier : 0); } }
    public override float DamageCoefficient { get { return SkillAbility.IsAbilityActive ? baseDamageCoefficient * SkillAbility.AbilityDamageCoefficient : baseDamageCoefficient; } }
    /// <summary>
    /// Only the active case is clamped to 0..1: a base of 0.6 plus an ability bonus of 0.5 gives
    /// 1.0, while an inactive base value is returned unchanged.
    /// </summary>
    public override float CriticalDamageChanceAmplifier { get { return SkillAbility.IsAbilityActive ? Mathf.Clamp01(baseCriticalDamageChanceAmplifier + SkillAbility.AbilityCriticalChanceAmplifier) : baseCriticalDamageChanceAmplifier; } }

    public override ESkillGroup SkillGroup { get { return ESkillGroup.Agility; } }
    public override ESkillKind SkillKind { get { return ESkillKind.Revolver; } }

    protected override void InternalWeaponSkillInit(RevolverSkillContext context)
    {
        UpdateVariables(SkillLevel);
    }

    protected override void UpdateVariables(int skillLevel)
    {
        var modifier = Modifiers[skillLevel];
        SkillAbility.UpdateAbility(modifier);

        base.UpdateVariables(skillLevel);
    }
}
