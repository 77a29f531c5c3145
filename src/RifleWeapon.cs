
/// <summary>
/// Sets up a ranged weapon with rifle shot and prepare states and the owner's rifle skill. On an
/// ability shot whose ability is ready, it multiplies damage by the ability's boost coefficient,
/// sets critical chance, accuracy and penetration to 1, and then consumes the ability.
/// </summary>
public class RifleWeapon : RangeWeapon
{
    public RifleWeapon() : base()
    {
        SecondShotState = ShotState = BaseState.Factory.RifleShot;
        PrepareState = BaseState.Factory.PrepareRifleShot;
        ReloadState = BaseState.Factory.Reload;
    }

    protected override IWeaponSkill GetWeaponSkill(IWeaponSkillProvider provider)
    {
        return provider is null ? null : provider.RifleSkill;
    }

    protected override void ApplyAbilityOneShotModifiers(ProjectileInitContext context)
    {
        IWeaponSkill skill = GetWeaponSkill(SkillsProvider);
        if (skill != null && skill.Ability.CanUseAbility)
        {
            context.Damage *= SkillsProvider.RifleSkill.SkillAbility.AbilityDamageBoostCoefficient;
            context.CriticalDamageChance = 1f;
            context.Accuracy = 1f;
            context.Penetration = 1f;
            skill.Ability.UseAbility();
        }
    }
}
