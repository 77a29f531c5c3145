/*
 * Weapon types with explicit values 0 to 14 and Total = 15 as their count; Grenade is marked
 * obsolete as an error, so any code naming it fails to compile and must use TNT instead.
 */
using System;

public enum EWeaponType
{
    Fists = 0,
    Knife = 1,
    Axe = 2,
    Cudgel = 3,
    Revolver = 4,
    Rifle = 5,
    CannonTurret = 6,
    GatlingTurret = 7,
    HowitzerTurret = 8,
    TNT = 9,
    [Obsolete("Use TNT instead", true)]
    Grenade = 10,
    Bow = 11,
    Medikit = 12,
    Hammer = 13,
    Shotgun = 14,
    Total = 15,
}
