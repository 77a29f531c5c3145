/*
 * Reload command for one weapon. It is enabled when the weapon can reload, needs reloading and is
 * not already reloading, and a press forces a reload. The text shows the current over the base
 * magazine size, and the fill shows their ratio.
 */
using UnityEngine;

public class WeaponReloadCommand : BaseActionPanelCommand
{
    private readonly Weapon _weapon;

    public WeaponReloadCommand(Weapon weapon)
    {
        _weapon = weapon;
    }

    public override string TooltipText
    {
        get { return "Reload button tooltip".Localize(ELCategory.Tooltip); }
    }

    public override bool IsEnabled
    {
        get { return _weapon.CanReload && _weapon.NeedReload && !_weapon.IsReloading(); }
    }

    public override Sprite Icon
    {
        get { return SpecialModifiersGUI.Context.reloadActionButtonIcon; }
    }

    public override string TextValue
    {
        get { return _weapon.MagazineSize + "/" + _weapon.BaseMagazineSize; }
    }

    public override float FillAmount
    {
        // The float casts make, for example, 6/30 give 0.2 instead of integer division's 0.
        get { return (float)_weapon.MagazineSize / (float)_weapon.BaseMagazineSize; }
    }

    public override void Execute()
    {
        _weapon.ForceReload();
    }
}
