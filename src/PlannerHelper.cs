/*
 * Combat-planning math for choosing and timing weapon use. InWeaponRange compares a horizontal
 * squared distance with GetSqrWeaponRange. GetRangeWeaponEfficiency uses GetTimeToStartAttack to
 * estimate the damage taken while closing in, then compares kill times for the ranged and melee
 * weapons.
 */
using UnityEngine;

public static class PlannerHelper
{
    public static bool InWeaponRange(this IAttackable ally, IAttackable enemy, Weapon weapon)
    {
        var allyCell = Singleton<CarriageManager>.instance.FindCurrentCell(ally);
            
        // An enemy on a carriage is measured from its carriage cell and any other enemy from its
        // own position; the ally is always measured from its cell.
        var enemyPos = enemy.IsConnectedToCarriage ? Singleton<CarriageManager>.instance.FindCurrentCell(enemy).Position : enemy.Position;
                    
        var d = allyCell.Position - enemyPos;
        // Height is dropped so only horizontal distance counts. Squared values are compared, which
        // avoids a square root.
        d.y = 0;
        var sqrDist = Vector3.SqrMagnitude(d);
        var sqrWeaponRange = GetSqrWeaponRange(weapon);

        return sqrDist <= sqrWeaponRange;
    }

    public static float GetSqrWeaponRange(Weapon weapon)
    {
        var weaponRange = weapon.MaxDistance * 1f;
		// The squared range never drops below 2, so every weapon reaches about 1.41 units:
		// MaxDistance 1 gives 2, and MaxDistance 5 gives 25.
		var sqrWeaponRange = Mathf.Max(weaponRange * weaponRange, 2);

        return sqrWeaponRange;
    }

    public static float GetTimeToStartAttack(float distance, Character ally, Weapon weapon)
    {
        // Walking time until the target is inside the projectile's maxDistance, floored at 0.
        // Distance 20, maxDistance 15 and speed 2.5 give 2 s; distance 10 gives 0.
        return Mathf.Clamp((distance - weapon.ProjectileContext.moveBlockContext.maxDistance) / ally.MaxWalkSpeed, 0, float.PositiveInfinity);
    }

    public static float GetRangeWeaponEfficiency(Character ally, IAttackable enemy)
    {
        // With no ranged weapon the result is 1, and with a ranged weapon but no melee it is 0;
        // neither case runs the estimate.
        if (ally.RangedWeapon == null)
        {
            return 1;
        }

        if (ally.MeleeWeapon == null)
        {
            return 0;
        }

        var meleeDamageCoeff    = ally.GetWeaponSkill(ally.MeleeWeapon.WeaponType ).DamageCoefficient;
        var rangedDamageCoeff   = ally.GetWeaponSkill(ally.RangedWeapon.WeaponType).DamageCoefficient;

        var distanceToEnemy = Vector3.Distance(ally.Position, enemy.Position);
        var timeToAttackByRangeWeapon = GetTimeToStartAttack(distanceToEnemy, ally, ally.RangedWeapon);
        var timeToAttacByMeleeWeapon = GetTimeToStartAttack(distanceToEnemy, ally, ally.MeleeWeapon);

        var rangeDamage = ally.RangedWeapon.EstimateDamage(timeToAttackByRangeWeapon);
        var meleeDamage = ally.MeleeWeapon.EstimateDamage(timeToAttacByMeleeWeapon);

        // Time to kill is enemy HP plus the damage estimated for the approach, divided by damage
        // per second scaled by the weapon skill coefficient.
        var timeToKillEnemyWithRangeWeapon  =  (enemy.Hp + rangeDamage)  / (ally.RangedWeapon.GetDamagePerSec() * rangedDamageCoeff);
        var timeToKillEnemyWithMeleeWeapon  =  (enemy.Hp + meleeDamage ) / (ally.MeleeWeapon.GetDamagePerSec() * meleeDamageCoeff);

        // Grows with e to the distance, so at distance 10 melee time is scaled by about 22026
        // times the configured coefficient. This pushes the result toward 0 at range.
        var meleeExpCoefficient = Mathf.Exp(distanceToEnemy)
                                  *
                                  SpecialModifiersCharacter.Context.meleeWeaponExpCoefficient;

        // A smaller result means the ranged weapon kills faster than the penalised melee time.
        var rangeWeaponEfficiency = timeToKillEnemyWithRangeWeapon / (timeToKillEnemyWithMeleeWeapon * meleeExpCoefficient);

        return rangeWeaponEfficiency;
    }
}
