/// <summary>
/// Sets up a ranged weapon with pistol shot and prepare states, the shared reload state, and the
/// owner's revolver skill.
/// </summary>
public class RevolverWeapon : RangeWeapon
{
    public RevolverWeapon() : base()
    {
        SecondShotState = ShotState = BaseState.Factory.PistolShot;
        PrepareState = BaseState.Factory.PreparePistolShot;
        ReloadState = BaseState.Factory.Reload;
    }

    protected override IWeaponSkill GetWeaponSkill(IWeaponSkillProvider provider)
    {
        return provider is null ? null : provider.RevolverSkill;
    }
}
