/*
 * Cannon turret that picks its cannon shot, reload, advanced second shot and prepare states at
 * init, and widens each projectile's splash radius by the turret skill.
 */
using UnityEngine;
using Damage.ProjectileBlocks;

public class CannonTurretWeapon : TurretWeapon
{
	public CannonTurretWeapon(){}

    protected override void InitInternal(WeaponContext context)
    {
        ShotState = BaseState.Factory.CannonTurretShot;
        ReloadState = BaseState.Factory.CannonTurretReload;
        SecondShotState = BaseState.Factory.CannonAdvancedTurretShot;
        PrepareState = BaseState.Factory.CannonTurretPrepare;
    }

    protected override void ApplyProjectileModifiers(ProjectileInitContext context)
    {
        // For example, base 2 plus amplifier 3 with a maximum of 4 gives radius 4, and a negative
        // sum clamps to 0.
        context.EffectRadius = Mathf.Clamp(BaseEffectRadius + SkillsProvider.TurretSkill.EffectRadiusAmplifier, 
            0, SkillsProvider.TurretSkill.MaxAllowedSplashRadius);
    }
}
