/*
 * Puts the left item in the destination and sends the item it displaces to Game.player.HeroChest.
 * The price is the left item's alone, with trader-skill and amortization discounts.
 */
using UnityEngine;

public class ReplaceAndBuyTransaction : ITradeable, ITransaction {
	public ReplaceAndBuyTransaction(IItemable lhs, IItemable rhs, IItemHoldable origin, IItemHoldable destination) {
		_leftItem = lhs;
		_rightItem = rhs;
		_originHolder = origin;
		_destinationHolder = destination;
	}

	#region ITransaction implementation

	public bool IsApplyable {
		get {
			// The hero chest, not the origin, must accept the right item.
			return _destinationHolder.Accepts(_leftItem) && Game.player.HeroChest.Accepts(_rightItem);
		}
	}

	public void Complete() {
		// Both items leave their holders with parent id -1 before either is added, so each AddItem
		// lands in a free place.
		_originHolder.RemoveItem(_leftItem, -1);
		_destinationHolder.RemoveItem(_rightItem, -1);
		Game.player.HeroChest.AddItem(_rightItem);
		_destinationHolder.AddItem(_leftItem);
	}

	#endregion

    #region ITradeable implementation

    public string Name {
		get {
            return _leftItem.Name;
		}
	}

	public Sprite Icon {
		get {
            return _leftItem.Icon;
        }
	}

	public ITradeable Subject {
		get {
            return _leftItem;
        }
	}

	public float BasePrice {
		get {
            return _leftItem.BasePrice*BasePriceModifier;
        }
	}

	public float BasePriceModifier {
		get {
            return 1;
        }
	}

	public EDiscountMask DiscountMask {
		get {
			return EDiscountMask.TraderSkill | EDiscountMask.Amortization;
		}
	}
    #endregion

    readonly IItemHoldable _originHolder, _destinationHolder;
	readonly IItemable _leftItem, _rightItem;
}
