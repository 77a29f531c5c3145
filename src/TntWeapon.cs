/*
 * Specializes the throwable weapon for TNT: skill lookups go to the owner's TntSkill. A throw
 * marked as an ability shot replaces the projectile's effect with a smoke effect when the ability
 * can be used.
 */
using UnityEngine;
using Damage.ProjectileBlocks;

public class TntWeapon : ThrowableWeapon
{
    protected override IWeaponSkill GetWeaponSkill(IWeaponSkillProvider provider)
    {
        // A null provider gives a null skill, which the base class treats as no skill: neutral
        // multipliers and capped base range.
        return provider == null ? null : provider.TntSkill;
    }

    #region BaseConstructors

    public TntWeapon() : base() { }

    /// <summary>
    /// The smoke effect's duration, radius and enemy-range modifier come from the TntSkill ability,
    /// with spawn chance 1 and an empty damage block.
    /// </summary>
    protected override void ApplyAbilityOneShotModifiers(ProjectileInitContext context)
    {
        IWeaponSkill wsk = GetWeaponSkill(SkillsProvider);
        if (wsk != null && wsk.Ability.CanUseAbility)
        {
            //define ability and check if it's done, added to prevent multiple (dt/fixedDt) calls for use
            EffectContext ec = new EffectContext
            {
                effectType = EEffectType.SmokeEffect,
                effectSpawnChance = 1,
                effectTimeDuration = SkillsProvider.TntSkill.SkillAbility.AbilityActiveTime,
                damageBlockContext = new DamageBlockContext(),
                effectRadius = SkillsProvider.TntSkill.SkillAbility.AbilityEffectRadius,
                effectVariable = SkillsProvider.TntSkill.SkillAbility.AbilityEnemyAttackRangeModifier,
                viewUri = new string[] { "Database/System/Projectiles/Effects/View/SmokeEffectView" }
            };

            // Replaces the whole effect context, so this throw carries the smoke effect in place
            // of the configured one.
            context.EffectContext = ec;
            wsk.Ability.UseAbility();
        }
    }

    #endregion
}
