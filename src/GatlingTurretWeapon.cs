/// <summary>
/// Gatling turret that uses one shot state for both primary and secondary shots, plus its own
/// reload and prepare states.
/// </summary>
public class GatlingTurretWeapon : TurretWeapon
{
    public GatlingTurretWeapon(){}

    protected override void InitInternal(WeaponContext context)
    {
        SecondShotState = ShotState = BaseState.Factory.GatlingTurretShot;
        ReloadState = BaseState.Factory.GatlingTurretReload;
        PrepareState = BaseState.Factory.GatlingTurretPrepapre;
    }
}
