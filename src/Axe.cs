/// <summary>
/// Melee weapon whose primary and secondary attacks both use the axe attack state.
/// </summary>
public class Axe : MeleeWeapon
{
    public Axe() : base()
    {}

    protected override void InitInternal(WeaponContext context)
    {
        SecondShotState = ShotState = BaseState.Factory.AxeAttack;
    }
}
