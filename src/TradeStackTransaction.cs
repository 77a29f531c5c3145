/*
 * Moves a single unit of a stackable item to another holder, with trader-skill and amortization
 * discounts.
 */
using UnityEngine;

public class TradeStackTransaction : ITradeable, ITransaction {
	public TradeStackTransaction(IItemable item, IItemHoldable from, IItemHoldable to) {
		_moveableItem = item;
		_originHolder = from;
		_destinationHolder = to;
	}


	#region ITransaction implementation

	public bool IsApplyable {
		get {
			// Needs a stackable item with at least one unit that the destination accepts.
			return
				_moveableItem.IsStackable &&
				_moveableItem.Count >= 1 &&
				_destinationHolder.Accepts(_moveableItem);
		}
	}

	public void Complete() {
		// A lone unit is moved as the item itself, so its holder changes.
		if (_moveableItem.Count == 1) {
			_originHolder.RemoveItem(_moveableItem, -1);
			_destinationHolder.AddItem(_moveableItem);
		}
		else {
			// Otherwise the stack stays in the origin, which is refreshed after Pop(1), and only
			// the popped item goes to the destination; for example, a stack of 5 leaves 4 behind.
			var poppedItem = _moveableItem.Pop(1);
			_originHolder.UpdateContainer();
			_destinationHolder.AddItem(poppedItem);
		}
	}

	#endregion

	#region ITradeable implementation

	public string Name {
		get {
			return _moveableItem.Name;
		}
	}

	public Sprite Icon {
		get {
			return _moveableItem.Icon;
		}
	}

	public ITradeable Subject {
		get {
			return _moveableItem;
		}
	}

	public float BasePrice {
		get {
			return _moveableItem.BasePrice;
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
	readonly IItemable _moveableItem;
}
