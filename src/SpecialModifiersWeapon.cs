/// <summary>
/// Weapon modifier set that binds BaseSpecialModifiers to the weapon holder and context types and
/// supplies their database path.
/// </summary>
public class SpecialModifiersWeapon : BaseSpecialModifiers<SpecialModifiersWeapon, SpecialModifiersWeaponContextHolder, SpecialModifiersWeaponContext>
{
    protected override string DbPath
    {
        get { return "Database/System/SpecialModifiersWeaponStorage"; }
    }
}
