/// <summary>
/// Melee weapon that uses the cudgel attack state for both its primary and secondary attacks.
/// </summary>
public class Cudgel : MeleeWeapon
{
    public Cudgel() : base()
    {}

    protected override void InitInternal(WeaponContext context)
    {
        SecondShotState = ShotState = BaseState.Factory.CudgelAttack;
    }
}
