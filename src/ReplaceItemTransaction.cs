/*
 * Swaps two items between two holders, charging the left item's price minus the right item's.
 */
using UnityEngine;

public class ReplaceItemTransaction : ITradeable, ITransaction {
	public ReplaceItemTransaction(IItemable lhs, IItemable rhs, IItemHoldable origin, IItemHoldable destination) {
		_leftItem = lhs;
		_rightItem = rhs;
		_originHolder = origin;
		_destinationHolder = destination;
	}

	#region ITransaction implementation

	public bool IsApplyable {
		get {
			// Each holder must accept the item it is about to receive.
			return _destinationHolder.Accepts(_leftItem) && _originHolder.Accepts(_rightItem);
		}
	}

	public void Complete() {
		// Both removals come first, so each holder is empty when it gets the other item.
		_originHolder.RemoveItem(_leftItem, -1);
		_destinationHolder.RemoveItem(_rightItem, -1);
		_destinationHolder.AddItem(_leftItem);
		_originHolder.AddItem(_rightItem);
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
			// Left at 80 and right at 50 gives 30; the result is negative when the incoming item
			// is worth more.
			return _leftItem.BasePrice - _rightItem.BasePrice;
		}
	}

	public float BasePriceModifier {
		get {
			return 1f;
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
