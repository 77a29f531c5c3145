/*
 * A gatling target locked onto an ITargeted object that reads its position and distance live from
 * that object. It reports itself disabled as soon as the object stops being valid, and it builds
 * an updatable turret target rather than a fixed one.
 */
using UnityEngine;

public class DynamicTrainGatlingTargetInfo : GatlingTargetInfo
{
    private readonly ITargeted _targeted;

    public DynamicTrainGatlingTargetInfo(ITargeted targeted, IMovable parent, Vector3 direction,
        float distance)
        : base(targeted, parent, direction, distance, ETurretTragetKind.DynamicGatling)
    {
        _targeted = targeted;
    }

    public override bool Enabled
    {
        // Both conditions must hold, so setting Enabled to true has no effect while the target is
        // invalid.
        get { return _targeted.IsValid() && _enabled; }
        set { _enabled = value; }
    }

    public override Vector3 Position
    {
        get
        {
            return _targetProvider.Position;
        }
    }
    public override float TargetDistance
    {
        get
        {
            // Recomputed on every read from current positions instead of the distance captured at
            // construction.
            return (_targetProvider.Position - _parent.Position).magnitude;
        }
    }

    public override IPositionProvider CreateTarget(IPositionProvider parent)
    {
        // Returns an updatable target so the turret keeps tracking movement, unlike the fixed
        // target the base creates.
        return TurretUpdatableTarget.Instantiate(parent, this);
    }
}
