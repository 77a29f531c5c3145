/*
 * Prices ammunition clips for one turret as a tradeable entry. Init picks the icon and the
 * per-clip cost from the turret's weapon type, SetClips multiplies the clip count by that cost,
 * and BasePrice reports the result. Init has to run before SetClips, otherwise the clip cost is
 * still the default zero and the price comes out as 0.
 */
using UnityEngine;

public class BuyBulletsService : ITradeable
{
    public BuyBulletsService()
    {
    }

    public void Init(Turret turret)
    {
        // Weapon types other than the three listed leave both Icon and the clip cost unchanged.
        switch (turret.Weapon.WeaponType)
        {
            case EWeaponType.GatlingTurret:
                Icon = SpecialModifiersEconomy.Context.defaultGatlingIcon;
                _clipCost = SpecialModifiersEconomy.Context.defaultGatlingClipCost;
                break;
            case EWeaponType.CannonTurret:
            case EWeaponType.HowitzerTurret:
                Icon = SpecialModifiersEconomy.Context.defaultCannonIcon;
                _clipCost = SpecialModifiersEconomy.Context.defaultCannonBallCost;
                break;
        }
    }

    public void SetClips(int clipCount)
    {
        _clipCount = clipCount;
        // For example, 4 clips at a clip cost of 25 give a price of 100.
        _price = _clipCount * _clipCost;
    }

    public int ClipCount
    {
        get { return _clipCount; }
    }

    public string Name
    {
        get { return "Buy bullets"; }
    }

    public Sprite Icon { get; private set; }

    public float BasePrice
    {
        // The modifier is fixed at 1, so the base price equals the price last set by SetClips.
        get { return _price * BasePriceModifier; }
    }

    public float BasePriceModifier
    {
        get { return 1f; }
    }

    public float SellPrice
    {
        get { return 0f; }
    }
    private float _price;
    private int _clipCount;
    private float _clipCost;

    public EDiscountMask DiscountMask
    {
        get { return EDiscountMask.TraderSkill; }
    }
}
