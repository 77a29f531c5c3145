/*
 * TNT weapon skill in the Strength group. Each level's modifier goes to the TNT ability before the
 * base class caches the shared weapon stats.
 */
using UnityEngine;

public class TntSkill : WeaponSkill<TntSkillContext, TntSkillLevelMovifier, TntSkillContextHolder, TNTAbility>
{
    public override string StorageUri { get { return "TntSkill"; } }
    public override ESkillGroup SkillGroup { get { return ESkillGroup.Strength; } }
    public override ESkillKind SkillKind { get { return ESkillKind.Tnt; } }
    
    /// <summary>
    /// The level's base range bonus is ignored here: while the ability is active this returns only
    /// the ability's throw distance, and otherwise it returns 0.
    /// </summary>
    public override float RangeDistanceAmplifier { get { return SkillAbility.IsAbilityActive ? SkillAbility.AbilityThrowDistanceAmplifier : 0; } }

    protected override void InternalWeaponSkillInit(TntSkillContext context)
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
