/*
 * A gatling target with a straight-line aim. Elevation comes from the firing direction itself, and
 * the aim point is placed along the normalized direction at the stored distance, relative to the
 * parent's position and carriage angle.
 */
using UnityEngine;

public class GatlingTargetInfo : TargetInfo
{
    protected readonly IPositionProvider _targetProvider;

    public GatlingTargetInfo(IPositionProvider targetPositionProvider, IMovable parent, Vector3 direction,
        float distance, ETurretTragetKind targetKind = ETurretTragetKind.Gatling)
        : base(parent, direction, distance, 0, targetKind)
    {
        _targetProvider = targetPositionProvider;
        _targetDirection = direction;
    }

    public override float AimingAngle
    {
        get
        {
            // Elevation is the angle between the direction and its horizontal projection, signed
            // by its vertical part; for (1, 1, 0) the projection is (1, 0, 0), giving 45, and the
            // positive Y keeps it +45.
            var angle = Vector3.Angle(new Vector3(_targetDirection.x, 0, _targetDirection.z).normalized, _targetDirection) * 
                (Vector3.Dot(Vector3.up, _targetDirection) > 0  ? 1 : -1);
            return angle;
        }
    }

    public override Vector3 Position
    {
        get
        {
            // Unlike the base, this passes the unit direction and the real distance separately,
            // with the final flag set to true.
            return TurretHelper.CalculateTargetInfoPosition(_parent.Direction, _parent.Position,
                _targetDirection.normalized, _carriageOriginAngle, _targetDistance,true);
        }
    }
}
