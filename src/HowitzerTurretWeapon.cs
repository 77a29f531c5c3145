/*
 * Howitzer turret with its own shot, reload and prepare states. It shares the cannon's advanced
 * second shot and gets a splash radius widened by the turret skill.
 */
using UnityEngine;
using Damage.ProjectileBlocks;

public class HowitzerTurretWeapon : TurretWeapon
{
    public HowitzerTurretWeapon(){}

    protected override void InitInternal(WeaponContext context)
    {
        ShotState = BaseState.Factory.HowitzerTurretShot;
        ReloadState = BaseState.Factory.HowitzerTurretReload;
        SecondShotState = BaseState.Factory.CannonAdvancedTurretShot;
        PrepareState = BaseState.Factory.HowitzerTurretPrepare;
    }

    protected override void ApplyProjectileModifiers(ProjectileInitContext context)
    {
        // The sum is clamped between 0 and the skill's maximum splash radius.
        context.EffectRadius = Mathf.Clamp(BaseEffectRadius + SkillsProvider.TurretSkill.EffectRadiusAmplifier, 
                                        0, SkillsProvider.TurretSkill.MaxAllowedSplashRadius);
    }
}
