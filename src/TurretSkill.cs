/*
 * Turret weapon skill in the Strength group. Init copies the context's fixed maximum splash
 * radius. Each level update passes the modifier to the turret ability and caches its radius
 * increase before the base class caches the shared weapon stats.
 */
using UnityEngine;

public class TurretSkill : WeaponSkill<TurretSkillContext, TurretWeaponSkillLevelModifier, TurretSkillContextHolder, TurretAbility>
{
    public float EffectRadiusAmplifier { get; private set; }
    public float MaxAllowedSplashRadius { get; private set; }
    
    public override string StorageUri { get { return "TurretSkill"; } }
    public override ESkillGroup SkillGroup { get { return ESkillGroup.Strength; } }
    public override ESkillKind SkillKind { get { return ESkillKind.Turret; } }

    public float WeaponReloadTimeCoefficient { get { return SkillAbility.IsAbilityActive ? SkillAbility.AbilityReduceReloadTimeCoefficient : 1; } }

    protected override void InternalWeaponSkillInit(TurretSkillContext context)
    {
        // Fixed by the context and not by skill level.
        MaxAllowedSplashRadius = context.turretMaxAllowedSplashRadius;
        UpdateVariables(SkillLevel);
    }

    protected override void UpdateVariables(int skillLevel)
    {
        var modifier = Modifiers[skillLevel];
        SkillAbility.UpdateAbility(modifier);
        EffectRadiusAmplifier = modifier.radiusIncreaseValue;
        base.UpdateVariables(skillLevel);
    }
}
