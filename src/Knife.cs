/// <summary>
/// Melee weapon that uses the knife attack state for both its primary and secondary attacks.
/// </summary>
public class Knife : MeleeWeapon
{
    public Knife():base()
    {}

    protected override void InitInternal(WeaponContext context)
    {
        SecondShotState = ShotState = BaseState.Factory.KnifeAttack;
    }
}
