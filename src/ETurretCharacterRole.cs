/*
 * Turret crew roles as flags; All is 6 (HardWorker|Cannoneer), so it excludes None (1), and
 * Rotator aliases HardWorker.
 */
using System;

[Flags]
public enum ETurretCharacterRole
{
    None = 1,
    HardWorker = 2,
    Cannoneer = 4,
    All = 6,
    Rotator = HardWorker,
}
