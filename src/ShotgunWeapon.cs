using Damage.ProjectileBlocks;
using UnityEngine;

public class ShotgunWeapon : RangeWeapon
{
    public ShotgunWeapon() : base()
    {
        SecondShotState = ShotState = BaseState.Factory.RifleShot;
        PrepareState = BaseState.Factory.PrepareRifleShot;
        ReloadState = BaseState.Factory.Reload;
    }

    /// <summary>
    /// Shotguns share the rifle skill rather than having a skill of their own.
    /// </summary>
    protected override IWeaponSkill GetWeaponSkill(IWeaponSkillProvider provider)
    {
        return provider is null ? null : provider.RifleSkill;
    }

    /// <summary>
    /// Spawns BulletsPerShot pellets that share one init context. With a dispersion sector, each
    /// pellet is shuffled from the aimed direction, not from the previous pellet's one. Only the
    /// last projectile is returned.
    /// </summary>
    protected override BlockProjectile PrepareAndInsertProjectile(ProjectileInitContext initContext, Vector3 direction)
    {
        BlockProjectile projectile = null;
        for (int i = 0; i < BulletsPerShot; ++i)
        {
            Vector3 pelletDirection = direction;
            if (DispersionSector > 0)
                pelletDirection = MathHelper.ShuffleDirection(direction, DispersionSector, initContext.Accuracy);

            initContext.Direction = pelletDirection;
            projectile = BaseFactory<BlockProjectile, BlockProjectileView, BlockProjectileController, BlockProjectileContext, BlockProjectileHolder, BlockProjectile.Factory>.Instance.CreateModel(ProjectileContext);
            projectile.ApplyModifiers(initContext);
            projectile.DamageDealerData = GetExperienceReceiver();
            Singleton<BlockProjectileManager>.instance.InsertNewProjectile(projectile);
        }

        return projectile;
    }
}
