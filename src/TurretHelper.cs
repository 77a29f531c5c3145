/*
 * Geometry for turret aiming, plus a priority search for a point on a train to shoot at.
 * CalculateTargetPosition turns a flattened direction, the target's aiming angle and its distance
 * into a world point. CalculateTargetInfoPosition rotates a direction around Y to make up for how
 * far a parent has turned from a reference angle. FindTheBestTargetInTheTrain tries four checks in
 * a fixed order and stops at the first one that finds an in-range cell, reporting that cell and a
 * position.
 */
using UnityEngine;

public static class TurretHelper
{
    #region Public methods

    public static Vector3 CalculateTargetPosition(IPositionProvider src, ITurretTargetInfo target, Vector3 targetPosition)
    {
        // Only the horizontal heading is kept, because the vertical part comes from the aiming
        // angle; if source and target share x and z, the vector is zero and Normalize leaves it
        // zero.
        Vector3 direction = targetPosition - src.Position;
        direction.y = 0;
        direction.Normalize();
        Vector3 throwDirection = MathHelper.GetThrowDirection(direction, target.AimingAngle);
        return src.Position + throwDirection * target.TargetDistance;
    }

    public static Vector3 CalculateTargetInfoPosition(Vector3 parentDirection, Vector3 parentPosition, Vector3 targetDirection, float carriageOriginAngle, float targetDistance = 1, bool nullifyY = false)
    {
        // Signed angle of the parent's heading from +X, negative when it points toward +Z; for
        // example, parentDirection (0,0,1) gives 90 * -1 = -90.
        float currentAngle = Vector3.Angle(parentDirection, Vector3.right) * (Vector3.Dot(parentDirection, Vector3.forward) > 0 ? -1 : 1);
        // Rotating by the difference between the reference angle and the current heading makes the
        // direction relative to the parent's present turn.
        float angleRadOffset = carriageOriginAngle - currentAngle;
        Vector3 targetDirectionOffsetted = MathHelper.RotatePointAroundY(targetDirection, angleRadOffset);
        if (nullifyY)
        {
            targetDirectionOffsetted.y = 0;
        }
        // Height is fixed half a unit above the railroad level, and parentPosition.y is ignored.
        Vector3 newTargetPosition = new Vector3(parentPosition.x, Railroad.RailroadYOffset + 0.5f, parentPosition.z) + targetDirectionOffsetted * targetDistance;
        
        return newTargetPosition;
    }

    public static bool FindTheBestTargetInTheTrain(ITargetable turret, Train train, out Vector3 target, out Cell cell)
    {
        // The order sets the priority: a live carriage's turret, then a cell with a character in a
        // live window carriage with the lowest hp, then the locomotive, then any live carriage.
        // Short-circuiting keeps the outs of the first success.
        if (CheckTurretCarriage(turret, train, out target, out cell) ||
            CheckWindowPointsCarriage(turret, train, out target, out cell) ||
            CheckLocomotiveCarriage(turret, train, out target, out cell) || 
            CheckAnyAvailableCarriage(turret, train, out target, out cell))
        {
            return true;
        }

        return false;
    }

    #endregion

    #region Private methods

    private static bool CheckTurretCarriage(ITargetable turret, Train train, out Vector3 target, out Cell cell)
    {
        target = Vector3.zero;
        cell = null;
        for (int i = 0, imax = train.Count; i < imax; i++)
        {
            Carriage carriage = train.GetCarriage(i);
            Turret turretOnCarriage = carriage.Turret;
            // Skips carriages with no turret or no hp left.
            if (turretOnCarriage == null || carriage.Hp <= 0) continue;
            
            // Picks the carriage cell under the carriage's turret, and reports that turret's
            // position as the target.
            bool inRange = turret.IsInRange((cell = carriage.GetCellForPos(target = turretOnCarriage.Position)).Position);
            if (inRange)
            {
                return true;
            }
        }
        return false;
    }

    private static bool CheckWindowPointsCarriage(ITargetable turret, Train train, out Vector3 target, out Cell cell)
    {
        target = Vector3.zero;
        cell= null;
        Cell minHp = null;

        float minHpValue = float.MaxValue;
        for (int cur = 0, max = train.Count; cur < max; cur++)
        {
            Carriage carriage = train.GetCarriage(cur);
            Cell[] windowCell = carriage.WindowPoints;
            float hp = carriage.Hp;
            // The carriage-level filter comes first: the carriage needs window cells, positive hp
            // and its own position in range before single cells are tested.
            if (windowCell != null && windowCell.Length > 0 && carriage.Hp > 0 && turret.IsInRange(carriage.Position))
            {

                for (int j = 0, jmax = windowCell.Length; j < jmax; j++)
                {
                    Cell pos = windowCell[j];
                    // hp is the carriage's, so every cell of one carriage shares it; the strict <
                    // keeps the first qualifying cell of the lowest-hp carriage, and later
                    // carriages with equal hp don't replace it.
                    if (pos.IsOccupiedByCharacter() && hp < minHpValue && turret.IsInRange(pos.Position))
                    {
                        minHp = pos;
                        minHpValue = hp;
                    }
                }
            }
        }

        if (minHp != null)
        {
            target = minHp.Position;
            cell = minHp;
            return true;
        }
        return false;

    }

    private static bool CheckLocomotiveCarriage(ITargetable turret, Train train, out Vector3 target, out Cell cell)
    {
        target = Vector3.zero;
        cell = null;
        Carriage carriage = train.Locomotive;
        if (carriage != null && carriage.Hp > 0)
        {
            // Uses the cell at the locomotive's own position as the candidate.
            bool inRange = turret.IsInRange((cell = carriage.GetCellForPos(target = carriage.Position)).Position);
            if (inRange)
            {
                return true;
            }
        }
        return false;
    }

    private static bool CheckAnyAvailableCarriage(ITargetable turret, Train train, out Vector3 target, out Cell cell)
    {
        target = Vector3.zero;
        cell = null;
        for (int i = 0, imax = train.Count; i < imax; i++)
        {
            Carriage carriage = train.GetCarriage(i);
            if (carriage != null && carriage.Hp > 0)
            {
                // Returns the first live carriage by index whose cell is in range; on false,
                // target and cell keep the values from the last carriage tested.
                bool inRange = turret.IsInRange((cell = carriage.GetCellForPos(target = carriage.Position)).Position);
                if (inRange)
                {
                    return true;
                }
            }
        }
        return false;
    }
    #endregion
}
