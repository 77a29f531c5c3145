/*
 * Bow weapon that uses one attack state for both shots along with its own prepare and reload
 * states. When the bow skill's ability is ready, it turns the next projectile into a poison shot.
 */
using Damage.ProjectileBlocks;

public class BowWeapon : RangeWeapon
{
    public BowWeapon()
    {
        SecondShotState = ShotState = BaseState.Factory.BowAttack;
        PrepareState = BaseState.Factory.PrepareBow;
        ReloadState = BaseState.Factory.BowReload;
    }

    protected override IWeaponSkill GetWeaponSkill(IWeaponSkillProvider provider)
    {
        return provider == null ? null : provider.BowSkill;
    }

    protected override void ApplyAbilityOneShotModifiers(ProjectileInitContext context)
    {
        var skill = GetWeaponSkill(SkillsProvider);
        // Both a skill and a usable ability are required; otherwise the projectile context is left
        // unchanged.
        if (skill != null && skill.Ability.CanUseAbility)
        {
            // The poison effect always spawns (chance 1.0) and lasts for the ability's active
            // time. It deals no object damage because objectDamageCoeff is zero.
            context.EffectContext = new EffectContext()
            {
                effectType = EEffectType.LocalPoisonEffect,
                effectSpawnChance = 1.0f,
                effectTimeDuration = SkillsProvider.BowSkill.SkillAbility.AbilityActiveTime,

                damageBlockContext = new DamageBlockContext()
                {
                    damage = SkillsProvider.BowSkill.SkillAbility.AbilityPoisonDamageAmplifier,
                    objectDamageCoeff = 0.0f
                },

                effectVariable = SkillsProvider.BowSkill.SkillAbility.AbilityTargetSpeedReductionCoefficient,
                viewUri =  new [] { "Database/System/Projectiles/Effects/View/LocalPoisonEffectView" }
            };

            // The empowered shot also gets full accuracy and penetration.
            context.Accuracy = 1.0f;
            context.Penetration = 1.0f;
            // UseAbility runs only after the context has been filled in.
            skill.Ability.UseAbility();
        }
    }
}
