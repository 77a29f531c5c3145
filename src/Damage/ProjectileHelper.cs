/*
 * Computes the distance falloff multiplier for damage from a projectile position to a target
 * within a radius.
 */
using UnityEngine;

namespace Damage
{
    namespace ProjectileBlocks
    {
        public static class ProjectileHelper
        {
            public static float GetDamageCoefficient(IDamageable target, float radius, Vector3 projectilePosition, float projectileDamageDistanceCoefficient)
            {
                // A radius of 0 or less means no falloff, so full damage is applied at any
                // distance.
                if (radius <= 0)
                {
                    return 1f;
                }
                var distance = Vector3.Magnitude(projectilePosition - target.Position);
                if (distance > radius)
                {
                    return 0;
                }
                
                // The raw coefficient falls linearly from 1 at the centre to 0 at the edge. The
                // result is then scaled between projectileDamageDistanceCoefficient and 1. For
                // example, with radius 5, distance 3 and a coefficient of 0.5, the result is 0.5 +
                // 0.5 × 0.4 = 0.7.
                var coeff = MathHelper.AreFloatsEqual(radius, 0) ? 1f : 1f - (distance < radius ? distance : radius) / radius;
                var damageCoeff = projectileDamageDistanceCoefficient + (1 - projectileDamageDistanceCoefficient) * coeff;
                return damageCoeff;
            }
        }
    }
}
