/*
 * Builds the TargetInfo subtype a turret needs from its weapon type, either for a fixed world
 * point or for a followed ITargeted. Cannon and howitzer targets carry a horizontal direction and
 * distance; static ones also get an aiming angle, and follow ones get the projectile speed.
 * Gatling targets instead carry a watch vector from the cannon toward the target plus an offset,
 * with its length as distance. Unknown weapon types yield null.
 */
using UnityEngine;

public static class TurretTargetFactory
{
    public static TargetInfo CreateStaticTarget(Turret turret, Vector3 target)
    {
        switch (turret.Weapon.WeaponType)
        {
            case EWeaponType.CannonTurret:
                return CreateStaticTargetEx(turret, target, false);
            case EWeaponType.HowitzerTurret:
                // The final flag is passed as isHowitzer to MathHelper.GetAngle.
                return CreateStaticTargetEx(turret, target, true);
            case EWeaponType.GatlingTurret:
                
                IMovable src = turret;
                // A turret mounted on a carriage (ParentId above -1) is measured from that
                // carriage instead of from itself.
                if (turret.ParentId > -1)
                {
                    Carriage carriage = Singleton<CarriageManager>.instance.GetById(turret.ParentId);
                    src = carriage;
                }

                // The turret's horizontal offset from its carriage, zero when unmounted, is added
                // back into the watch vector.
                Vector3 directionOffset = turret.Position - src.Position;
                directionOffset.y = 0;
                Vector3 watchTarget = target - turret.Position + directionOffset - turret.CannonOffsetPosition + BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.targetStandOffset;
                return new GatlingTargetInfo(new DummyPositionTarget(target), src, watchTarget, watchTarget.magnitude, ETurretTragetKind.Gatling);

            default:
                return null;
        }
    }

    private static TargetInfo CreateStaticTargetEx(Turret turret, Vector3 target, bool isHowitzer)
    {
        Carriage carriage = Singleton<CarriageManager>.instance.GetById(turret.ParentId);
        Vector3 dist = target - turret.Position;
        dist.y = 0;

        bool hasTrajectory;
        // The angle is computed from the muzzle point raised by the rail height toward the target
        // at the projectile speed, and then negated.
        float aimingAngle = -MathHelper.GetAngle(turret.Position + turret.CannonOffsetPosition + new Vector3(0, Railroad.RailroadYOffset, 0), target, turret.Weapon.ProjectileContext.moveBlockContext.speed, out hasTrajectory, isHowitzer);
        if (!hasTrajectory)
        {
            // Falls back to a fixed 45 when GetAngle reports no trajectory.
            aimingAngle = 45f;
        }
        TargetInfo targetInfo = new TargetInfo(carriage, dist.normalized, dist.magnitude, aimingAngle, ETurretTragetKind.Default);
        return targetInfo;
    }

    public static TargetInfo CreateFollowTarget(Turret turret, ITargeted target, bool isOutside = true)
    {
        Vector3 targetPosition = target.Position;

        Vector3 dist = targetPosition - turret.Position;
        dist.y = 0;

        switch (turret.Weapon.WeaponType)
        {
            case EWeaponType.CannonTurret:
                // The follow target info gets the projectile speed; the last flag is the only
                // difference between cannon (true) and howitzer (false).
                return new CellTargetInfo(target, turret.Weapon.ProjectileContext.moveBlockContext.speed, turret, dist.normalized, dist.magnitude, true);
            case EWeaponType.HowitzerTurret:
                return new CellTargetInfo(target, turret.Weapon.ProjectileContext.moveBlockContext.speed, turret, dist.normalized, dist.magnitude, false);
            case EWeaponType.GatlingTurret:
                Vector3 watchTarget = target.Position - turret.Position - turret.CannonOffsetPosition;
                
                var origin = target as Character;
                // Characters supply their own AttackOffset; any other target uses the shared
                // targetStandOffset from the character special-modifiers context.
                if (origin != null)
                {
                    watchTarget += origin.AttackOffset;
                }
                else
                {
                    watchTarget += BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.targetStandOffset;
                }

                // isOutside, true by default, chooses DynamicGatlingTargetInfo; false chooses
                // DynamicTrainGatlingTargetInfo. Both get the same watch vector and its length.
                if (isOutside)
                {
                    return new DynamicGatlingTargetInfo(target, turret, watchTarget, watchTarget.magnitude);
                }
                else
                {
                    return new DynamicTrainGatlingTargetInfo(target, turret, watchTarget, watchTarget.magnitude);
                }
            default:
                return null;
        }
    }
}
