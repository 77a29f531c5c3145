/// <summary>
/// Whether a weapon perk modifier applies to melee or to ranged weapons.
/// </summary>
public enum EWeaponPerkModifierType
{
    MeleeWeaponPerkModifier,
    RangeWeaponPerkModifier,
}
