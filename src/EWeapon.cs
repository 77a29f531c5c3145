/// <summary>
/// Melee and primary weapon entries; NumberOf equals their count, 2.
/// </summary>
public enum EWeapon
{
    MeleeWeapon,
    PrimaryWeapon,
    NumberOf,
}
