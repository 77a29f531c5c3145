/*
 * Bit flags for tactical point kinds, combinable with |; None is 1 rather than 0, and All is 255,
 * the OR of the eight flags from None to BoostPoint.
 */
using System;

[Flags]
public enum ETacticalPointKind
{
    None = 1,
    Shelter = 2,
    Turret = 4,
    Hospital = 8,
    Shed = 16,
    ShootingPoint = 32,
    Forge = 64,
    BoostPoint = 128,
    TrainExit = 256,
    All = 255,
}
