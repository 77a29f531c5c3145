/*
 * Tradeable item with name, icon, base price and price modifier, and a discount mask.
 */
using UnityEngine;

public interface ITradeable
{
    string Name { get; }
    Sprite Icon { get; }
    float BasePrice { get; }
    float BasePriceModifier { get; }
    EDiscountMask DiscountMask { get; }
}
