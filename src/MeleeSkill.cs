/// <summary>
/// Melee weapon skill in the Strength group. Its accuracy and range amplifiers are 0 at every
/// level, and its damage, crit and attack-speed tooltip labels use melee wording. On init and on
/// each level change, it refreshes the melee ability from the level modifier before the base class
/// caches the shared weapon stats.
/// </summary>
public class MeleeSkill : WeaponSkill<MeleeSkillContext, MeleeSkillLevelModifier, MeleeSkillContextHolder, MeleeAbility>
{
    public override string StorageUri { get { return "MeleeSkill"; } }
    public override ESkillGroup SkillGroup { get { return ESkillGroup.Strength; } }
    public override ESkillKind SkillKind { get { return ESkillKind.Melee; } }

    public override float ShootingAccuracyAmplifier { get { return 0; } }
    public override float RangeDistanceAmplifier { get { return 0; } }

    protected override string WeaponDamageString { get { return "MELEE DAMAGE"; } }
    protected override string CritChanceString { get { return "MELEE CRIT CHANCE"; } }
    protected override string ShootingTimeString { get { return "MELEE ATTACK SPEED"; } }

    protected override void InternalWeaponSkillInit(MeleeSkillContext context)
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
