/*
 * Lets a turret read the owner's turret skill and reload a partial magazine in proportion to the
 * missing rounds. Reload is called repeatedly with frame time and keeps the weapon in its reload
 * state until enough time has built up.
 */
using UnityEngine;

public abstract class TurretWeapon : RangeWeapon
{
    public TurretWeapon() : base()
    {
        // The id is negated and offset, for example NextId 5 gives −10004.
        Id = -TypedModel<WeaponContext, Weapon>.NextId - 9999;
    }

    protected override IWeaponSkill GetWeaponSkill(IWeaponSkillProvider provider)
    {
        return provider != null ? provider.TurretSkill : null;
    }

    public override float Reload(float dt)
    {
        ReloadTime += dt;

        int magazineValue = BaseMagazineSize - MagazineSize;
        if (magazineValue > TotalBullets)
        {
            magazineValue = TotalBullets;
        }
        // For example, a base reload of 3 with a coefficient of 1 and a magazine of 10 gives 0.3
        // per round, so 4 missing rounds need 1.2.
        float timefactor = BaseReloadTime / (SkillsProvider == null ? 1 : SkillsProvider.TurretSkill.WeaponReloadTimeCoefficient) / BaseMagazineSize;
        float bulletTime = magazineValue * timefactor;

        PrimaryState = ReloadState;

        float reduced = ReloadTime - bulletTime;
        if (reduced >= 0)
        {
            IsNeedForceReload = false;

            MagazineSize += magazineValue;
            MagazineSize = Mathf.Clamp(MagazineSize, 0, BaseMagazineSize);

            ReloadTime = 0f;

            TotalBullets -= magazineValue;

            reduced = reduced > dt ? dt : reduced;
        }

        if (reduced >= 0f)
            PrimaryState = BaseState.Factory.Idle;

        // Returns 0 while reloading. Once reloading is done it returns the time left over, never
        // more than dt.
        return reduced < 0 ? 0 : reduced;
    }
}
