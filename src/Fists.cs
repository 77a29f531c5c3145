/// <summary>
/// Melee weapon that uses the fists attack state for both its primary and secondary attacks.
/// </summary>
public class Fists : MeleeWeapon
{
    public Fists() : base()
    {}

    protected override void InitInternal(WeaponContext context)
    {
        SecondShotState = ShotState = BaseState.Factory.FistsAttack;
    }
}
