/*
 * Turret target info adding target distance and aiming angle to course, direction, movement and
 * position.
 */
using UnityEngine;

public interface ITurretTargetInfo : ICoursable, IDirectionProvider, IMovable, IPositionProvider
{
     float TargetDistance { get; }

     float AimingAngle { get; }
}
