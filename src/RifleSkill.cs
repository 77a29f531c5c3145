/// <summary>
/// Rifle weapon skill in the Agility group, stored under "RifleSkill". On init and on each level
/// change, it updates the rifle ability from that level's modifier and then lets the base class
/// cache the shared weapon stats.
/// </summary>
public class RifleSkill : WeaponSkill<RifleSkillContext, RifleSkillLevelModifiers, RifleSkillContextHolder, RifleAbility>
{
    public override string StorageUri { get { return "RifleSkill"; } }

    public override ESkillGroup SkillGroup { get { return ESkillGroup.Agility; } }
    public override ESkillKind SkillKind { get { return ESkillKind.Rifle; } }
    
    protected override void InternalWeaponSkillInit(RifleSkillContext context)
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
