/*
 * Splits one unit off the left stack to replace the right item in the destination, and sends the
 * right item to the origin. The price is the two items' prices added.
 */
using UnityEngine;

public class UnstackAndReplaceTransaction : ITradeable, ITransaction {
	public UnstackAndReplaceTransaction(IItemable lhs, IItemable rhs, IItemHoldable origin, IItemHoldable destination) {
		_leftItem = lhs;
		_rightItem = rhs;
		_originHolder = origin;
		_destinationHolder = destination;
	}

	#region ITransaction implementation

	public bool IsApplyable {
		get {
			// A count above 1 keeps at least one unit in the origin after the pop.
			return _leftItem.Count > 1 && _destinationHolder.Accepts(_leftItem) && _originHolder.Accepts(_rightItem);
		}
	}

	public void Complete() {
		// The pop happens before the right item leaves the destination; the origin then receives
		// the right item while still holding the reduced stack.
		var unstackedItem = _leftItem.Pop(1);
		_destinationHolder.RemoveItem(_rightItem, -1);
		_destinationHolder.AddItem(unstackedItem);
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
			return _leftItem.BasePrice + _rightItem.BasePrice;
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
