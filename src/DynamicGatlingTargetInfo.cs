/*
 * A gatling target that follows a moving position provider, lifted to rail height so the turret
 * aims at the railroad level rather than the raw point.
 */
using UnityEngine;

public class DynamicGatlingTargetInfo : GatlingTargetInfo
{
    public DynamicGatlingTargetInfo(IPositionProvider targetPositionProvider, IMovable parent, Vector3 direction,
        float distance)
        : base(targetPositionProvider, parent, direction, distance, ETurretTragetKind.DynamicGatling)
    {
    }

    public override Vector3 Position
    {
        get
        {
            // The offset only changes Y, so a provider at (3, 0, 7) yields (3, RailroadYOffset,
            // 7).
            return _targetProvider.Position +
                   new Vector3(0,
                       Railroad.RailroadYOffset, 0);
        }
    }
}
