/*
 * The base turret target description. It stores the parent mover, a firing direction, a distance
 * and an aiming angle, and derives the carriage origin angle from the parent's heading at
 * construction. Position is computed from those values through TurretHelper, and subclasses
 * override the aiming angle, position or distance to track live targets. CreateTarget turns the
 * description into a fixed turret target; overrides may return other kinds.
 */
using UnityEngine;

public class TargetInfo : ICoursable, IDirectionProvider, IMovable, IPositionProvider, ITurretTargetInfo
{
    protected bool _enabled;
    protected IMovable _parent;
    protected float _carriageOriginAngle;
    protected float _targetDistance;
    protected Vector3 _targetDirection;
    private float _aimingAngle;

    public TargetInfo(
        IMovable parentMovable,
        Vector3 direction,
        float distance,
        float targetAimingAngle = 0f,
        ETurretTragetKind targetKind = ETurretTragetKind.Default)
    {
        SetTargetData(parentMovable, direction, distance, targetAimingAngle);
        // Signed heading of the parent measured from +X: a heading of (0, 0, 1) gives 90 times -1
        // = -90, and (0, 0, -1) gives +90. It is captured once, so later turns of the parent do
        // not update it.
        _carriageOriginAngle = Vector3.Angle(parentMovable.Direction, Vector3.right) *
                               (Vector3.Dot(parentMovable.Direction, Vector3.forward) > 0 ? -1 : 1);

        TargetKind = targetKind;
        _enabled = true;
    }

    public virtual bool Enabled
    {
        get { return _enabled; }
        set { _enabled = value; }
    }

    public virtual float CarriageOriginAngle
    {
        get { return _carriageOriginAngle; }
    }

    public virtual float TargetDistance
    {
        get { return _targetDistance; }
    }

    public ETurretTragetKind TargetKind { get; protected set; }

    private void SetTargetData(IMovable parentMovable, Vector3 direction, float distance, float targetAimingAngle)
    {
        _parent = parentMovable;
        _targetDirection = direction;
        _targetDistance = distance;
        _aimingAngle = targetAimingAngle;
    }

    public void SetPosition(Vector3 position)
    {
    }

    public void SetDirection(Vector3 direction)
    {
    }

    public virtual float AimingAngle
    {
        get { return _aimingAngle; }
    }

    public virtual Vector3 Position
    {
        get
        {
            // The direction is pre-scaled by distance, and 1 is passed as the distance with the
            // flag false.
            return TurretHelper.CalculateTargetInfoPosition(_parent.Direction, _parent.Position,
                _targetDirection*_targetDistance, _carriageOriginAngle, 1, false);
        }
    }

    public Vector3 Direction
    {
        get { return _targetDirection; }
    }
    /// <summary>
    /// Wraps this description in a fixed target; subclasses that track moving targets override
    /// this.
    /// </summary>
    public virtual IPositionProvider CreateTarget(IPositionProvider parent)
    {
        return TurretFixedTarget.Instantiate(parent, this);
    }
}
