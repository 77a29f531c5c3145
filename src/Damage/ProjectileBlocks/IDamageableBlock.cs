/*
 * Describes the damage stage of a projectile built from blocks. It exposes damage, critical
 * chances, penetration and scaling coefficients, takes modifiers from a ProjectileInitContext, and
 * applies damage at a position to a set of IDamageable targets. It also acts as an
 * IDamageableVisitor.
 */
namespace Damage.ProjectileBlocks
{
    public interface IDamageableBlock : IDamageableVisitor
    {
        float Damage { get; }
        float WeaponCriticalDamageChance { get; }
        float ProjectileCriticalDamageChance { get;  }

        void ApplyModifiers(ProjectileInitContext context);
        
        void ApplyDamage(UnityEngine.Vector3 position, IDamageable[] damageables);
        void SetDamageDealer(ExpReceiver receiver);

        /// <summary>
        /// These are separate flags, so finished damage does not by itself allow destruction.
        /// </summary>
        bool DamageComplete { get; }
        bool AllowToDestroy { get; }

        float Penetration { get; }

        float DamageNonliveCoeff { get; }
        float DamageLiveCoeff { get; }
        float CriticalDamageMult { get; }
        float DamageDispersion { get; }
        float DamagePerDistCoefficient { get; }
    }
}
