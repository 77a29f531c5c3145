/*
 * Moves a chosen number of units from a stack to another holder. SetItemsCount must be called
 * before IsApplyable and Complete, or one unit is used.
 */
using UnityEngine;

public class UnstackItemAndMove : ITradeable, ITransaction {
	public UnstackItemAndMove(IItemable item, IItemHoldable from, IItemHoldable to) {
		_moveableItem = item;
		_originHolder = from;
		_destinationHolder = to;
	}

	#region ITransaction implementation

	public bool IsApplyable {
		get {
			return
				_moveableItem.IsStackable &&
				_moveableItem.Count - _itemsCount >= 1 &&
				_destinationHolder.Accepts(_moveableItem);
		}
	}

	public void SetItemsCount(int count) {
		_itemsCount = count;
	}

	public void Complete() {
		var popItem = _moveableItem.Pop(_itemsCount);
		// The origin keeps the smaller stack, so it is refreshed, and only the popped part is
		// added to the destination.
		_originHolder.UpdateContainer();
		_destinationHolder.AddItem(popItem);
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
			// Scaled by the count: a BasePrice of 20 for 3 units gives 60.
			return _moveableItem.BasePrice * _itemsCount;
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
	readonly IItemable _moveableItem;
	private int _itemsCount = 1;
}
