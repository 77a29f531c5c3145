/*
 * Mutable per-shot parameters seeded from a projectile config. Speed, range, damage, critical
 * chance, penetration and effect radius are copied from its move and main effect contexts. Parent
 * id, position, direction, attack mask, accuracy and the extra effect start at their defaults for
 * the caller to set. EffectBlock.ApplyModifiers receives this object.
 */
using Damage.ProjectileBlocks;
using UnityEngine;

public class ProjectileInitContext
{
    public int ParentId { get; set; }

    public Vector3 Position { get; set; }

    public Vector3 Direction { get; set; }

    public int AttackMask { get; set; }

    public float Damage { get; set; }

    public float MaxDistance { get; set; }

    public float MaxSpeed { get; set; }

    public float CriticalDamageChance { get; set; }

    public float EffectRadius { get; set; }

    public float Accuracy { get; set; }

    public float Penetration { get; set; }

    public EffectContext EffectContext { get; set; }

    /// <summary>
    /// The config and its move, main effect and damage sub-contexts must be non-null;
    /// BlockProjectileContext's parameterless constructor guarantees that.
    /// </summary>
    public ProjectileInitContext(BlockProjectileContext mainContext)
    {
        MaxSpeed = mainContext.moveBlockContext.speed;
        MaxDistance = mainContext.moveBlockContext.maxDistance;
        Damage = mainContext.mainEffectContext.damageBlockContext.damage;
        CriticalDamageChance = mainContext.mainEffectContext.damageBlockContext.criticalDamageChance;
        Penetration = mainContext.mainEffectContext.damageBlockContext.penetration;
        EffectRadius = mainContext.mainEffectContext.effectRadius;
    }
}
