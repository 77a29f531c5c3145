/*
 * A turret target pinned to a cell whose position is read live from the cell provider. Its aiming
 * angle is a ballistic elevation from the parent to the cell, computed with the shot power on a
 * low arc, or a high arc for howitzers.
 */
using UnityEngine;

public class CellTargetInfo : TargetInfo
{
    private readonly IPositionProvider _cell;
    private readonly float _power;
    private readonly bool _isLowTrajectory;

    public CellTargetInfo(IPositionProvider cell, float power, IMovable parent, Vector3 direction, float distance,
        bool isHowitzer)
        : base(parent, direction, distance, 0, ETurretTragetKind.Cell)
    {
        _cell = cell;
        _power = power;
        // Howitzers fire on the high arc, so the low-trajectory flag is their inverse.
        _isLowTrajectory = !isHowitzer;
    }

    public override float AimingAngle
    {
        get
        {
            var fromTarget = false;
            // The helper's result is negated before use, and its out flag decides whether that
            // result is kept.
            var angle = -MathHelper.GetAngle(_parent.Position, Position, _power, out fromTarget, _isLowTrajectory);
            if (!fromTarget)
            {
                // When the out flag comes back false, the computed angle is discarded and a fixed
                // 45 degrees is used.
                angle = 45;
            }
            return angle;
        }
    }

    public override Vector3 Position
    {
        get { return _cell.Position; }
    }
}
