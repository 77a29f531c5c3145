/*
 * Deals a projectile's damage to a set of damageables and resolves wall and floor hits through
 * visitor callbacks. ApplyDamage marks damage complete and destruction allowed, records the hit
 * position, hands itself to each target, and counts characters it drops from positive to zero hit
 * points. The Visit methods roll evasion, then apply absorption, critical and armor. If
 * penetration exceeds armor, the leftover damage carries on and the block is reopened; otherwise
 * damage is zeroed.
 */
using Damage.ProjectileBlocks;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
    public class DamageBlock : BaseDamageBlock
    {
        /// <summary>
        /// The kill counter is never reset, so kills add up across calls; one kill in each of two
        /// calls gives 2 on the second call and unlocks the double kill.
        /// </summary>
        private int _killedCharacterCount = 0;

        public DamageBlock()
            : base()
        {
        }

        public override void ApplyDamage(Vector3 position, IDamageable[] damageables)
        {
            // Both flags are set before any target is visited; a penetrating Visit can clear them
            // again through OnPenetrate.
            DamageComplete = true;
            AllowToDestroy = true;
            // Visit uses lastPosition for the distance coefficient and for reporting where damage
            // landed.
            lastPosition = position;
            if (damageables != null)
            {
                for (int i = 0; i < damageables.Length; i++)
                {
                    var damageable = damageables[i];
                    // Hit points are read before AcceptProjectile, so only characters alive before
                    // this hit can count as kills.
                    bool isCharacterWithOwnHp = damageable is Character && damageable.Hp > 0f;
                    damageable.AcceptProjectile(this);
                    if (isCharacterWithOwnHp && MathHelper.IsZero(damageable.Hp))
                    {
                        _killedCharacterCount++;
                    }
                }
            }
            
            // The counter must match exactly; once it passes 3, this method unlocks nothing more.
            if (_killedCharacterCount == 2)
            {
                SALManager.UnlockAchievement(EAchievement.ACTION_DOUBLE_KILL);
            }
            
            if (_killedCharacterCount == 3)
            {
                SALManager.UnlockAchievement(EAchievement.ACTION_TRIPPLE_KILL);
            }
        }

        public override void Visit(Wall wall)
        {
            // A successful evasion ends the visit with no damage dealt and no penetration, as for
            // floors.
            if (GameRandom.random.Value < wall.Evasion)
            {
                wall.Evade();
                OnVisitComplete();
                return;
            }
            // Absorption comes first: with Damage 100 and Absorbtion 0.2, 80 remains.
            DmgAfterAbsorbtion = (1f - wall.Absorbtion) * Damage;
            bool isCritical = IsCriticalDamage();
            float wallPenetration = Penetration;
            // If penetration does not exceed armor, the wall keeps the (1 - ArmorCoeff) share and
            // the projectile stops. With 80 remaining and ArmorCoeff 0.5, that gives 40 before
            // dispersion, critical, non-live and distance factors.
            if (wallPenetration <= wall.ArmorCoeff)
            {
                var wallDamage = DmgAfterAbsorbtion * (1f - wall.ArmorCoeff);
                var finalWallDamage = DamageWithDispersion(wallDamage) * (isCritical ? CriticalDamageMult : 1f) * DamageNonliveCoeff * ProjectileHelper.GetDamageCoefficient(wall, Radius, lastPosition, DamagePerDistCoefficient);
                wall.AcceptDamage(finalWallDamage, isCritical, lastPosition, DamageProvider);
                // Zeroed so nothing carries into a later target.
                Damage = 0f;
                OnVisitComplete();
            }
            else
            {
                // With Penetration 0.8 and ArmorCoeff 0.5 the modifier is 0.3: 80 × 0.3 = 24
                // carries on and the wall's share is 80 − 24 = 56.
                float realPenetrationModifier = wallPenetration - wall.ArmorCoeff;
                float damageAfterPenetration = DmgAfterAbsorbtion * realPenetrationModifier;
                float wallArmorCoeff = DmgAfterAbsorbtion - damageAfterPenetration;
                var wallDamage = DamageWithDispersion(wallArmorCoeff) * (isCritical ? CriticalDamageMult : 1f) * DamageNonliveCoeff * ProjectileHelper.GetDamageCoefficient(wall, Radius, lastPosition, DamagePerDistCoefficient);
                wall.AcceptDamage(wallDamage, isCritical, lastPosition, DamageProvider);
                // The carried amount becomes the damage for the next target.
                Damage = damageAfterPenetration;
                OnPenetrate();
            }
        }

        /// <summary>
        /// Same rules as the wall visit, using the floor's evasion, absorption and armor.
        /// </summary>
        public override void Visit(Floor floor)
        {
            if (GameRandom.random.Value < floor.Evasion)
            {
                floor.Evade();
                OnVisitComplete();
                return;
            }
            DmgAfterAbsorbtion = (1f - floor.Absorbtion) * Damage;
            bool isCritical = IsCriticalDamage();
            float floorPenetration = Penetration;
            if (floorPenetration <= floor.ArmorCoeff)
            {
                var floorDamage = DmgAfterAbsorbtion * (1f - floor.ArmorCoeff);
                var finalFloorDamage = DamageWithDispersion(floorDamage) * (isCritical ? CriticalDamageMult : 1f) * DamageNonliveCoeff * ProjectileHelper.GetDamageCoefficient(floor, Radius, lastPosition, DamagePerDistCoefficient); ;
                floor.AcceptDamage(finalFloorDamage, isCritical, lastPosition, DamageProvider);
                Damage = 0f;
                OnVisitComplete();
            }
            else
            {
                float realPenetrationModifier = floorPenetration - floor.ArmorCoeff;
                float damageAfterPenetration = DmgAfterAbsorbtion * realPenetrationModifier;
                float floorArmorCoeff = DmgAfterAbsorbtion - damageAfterPenetration;
                var finalWallDamage = DamageWithDispersion(floorArmorCoeff) * (isCritical ? CriticalDamageMult : 1f) * DamageNonliveCoeff * ProjectileHelper.GetDamageCoefficient(floor, Radius, lastPosition, DamagePerDistCoefficient);
                floor.AcceptDamage(finalWallDamage, isCritical, lastPosition, DamageProvider);
                Damage = damageAfterPenetration;
                OnPenetrate();
            }
        }

        /// <summary>
        /// Clears both flags that ApplyDamage set, so the block no longer reports its damage
        /// complete or destruction allowed.
        /// </summary>
        protected void OnPenetrate()
        {
            AllowToDestroy = false;
            DamageComplete = false;
        }
    }
}
