using System;
using UnityEngine;

/// <summary>
/// A sector a cell can be attacked from or attack into, from startAngle to endAngle in degrees of
/// yaw (0 is +z, 90 is +x). left and right point along the start and end edges; their lengths are
/// the sector's inner range at those edges. isWindow marks a sector that opens through a window.
/// </summary>
[Serializable]
public class AttackSector
{
    public float startAngle;
    public float endAngle;
    public Vector3 left;
    public Vector3 right;
    public bool isWindow;

    public AttackSector(float startAngle, float endAngle, float leftRange, float rightRange)
    {
        this.startAngle = startAngle;
        this.endAngle = endAngle;
        left = MathHelper.YawToDirection(startAngle) * leftRange;
        right = MathHelper.YawToDirection(endAngle) * rightRange;
    }
}
