/*
 * Moves one item from one holder to another as a transaction, priced at the item's own BasePrice.
 */
using UnityEngine;

public class MoveItemTransaction : ITradeable, ITransaction {
	public MoveItemTransaction(IItemable item, IItemHoldable from, IItemHoldable to) {
		_movableItem = item;
		_originHolder = from;
		_destinationHolder = to;
	}

	#region ITransaction implementation

	/// <summary>
	/// Only the destination's Accepts decides.
	/// </summary>
	public bool IsApplyable {
		get {
			return _destinationHolder.Accepts(_movableItem);
		}
	}

	/// <summary>
	/// With ItemSlotHolder holders, removal clears the item's Holder and sets its parent id to -1,
	/// then AddItem sets the destination's values. The reverse order would leave the item with no
	/// holder.
	/// </summary>
	public void Complete() {
		_originHolder.RemoveItem(_movableItem, -1);
		_destinationHolder.AddItem(_movableItem);
	}

	#endregion

    #region ITradeable implementation

    public string Name {
		get {
            return _movableItem.Name;
        }
	}
	public Sprite Icon {
		get {
            return _movableItem.Icon;
        }
	}

	public ITradeable Subject {
		get {
            return _movableItem;
        }
	}

	public float BasePrice {
		get {
            return _movableItem.BasePrice*BasePriceModifier;
        }
	}

	public float BasePriceModifier {
		get {
            return 1;
        }
	}

	public EDiscountMask DiscountMask {
		get {
			return _movableItem.DiscountMask;
		}
	}
    #endregion

    readonly IItemHoldable _originHolder, _destinationHolder;
	readonly IItemable _movableItem;
}
