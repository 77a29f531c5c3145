/*
 * Bow weapon skill in the Agility group, stored under "BowSkill". On init and on each level
 * change, it passes that level's modifier to the bow ability first and then lets the base class
 * cache the shared weapon stats.
 */
using UnityEngine;

public class BowSkill : WeaponSkill<BowSkillContext, BowSkillLevelModifiers, BowSkillContextHolder, BowAbility>
{
    public override string StorageUri { get { return "BowSkill"; } }
    public override ESkillGroup SkillGroup { get { return ESkillGroup.Agility; } }
    public override ESkillKind SkillKind { get { return ESkillKind.Bow; } }

    protected override void InternalWeaponSkillInit(BowSkillContext context)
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
