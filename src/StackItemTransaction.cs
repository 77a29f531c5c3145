/*
 * Merges the right item into the left item's stack in place, priced as the left item with that
 * item's own discount mask.
 */
using UnityEngine;

public class StackItemTransaction : ITradeable, ITransaction {

	public StackItemTransaction(IItemable lhs, IItemable rhs, IItemHoldable to)
	{
		_destinationHolder = to;
		_leftItem = lhs;
		_rightItem = rhs;
	}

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
            return _leftItem.BasePrice;
        }
	}

	public float BasePriceModifier {
        get {
            return 1;
        }
	}

	public EDiscountMask DiscountMask {
        get {
            return _leftItem.DiscountMask;
        }
	}

	#endregion

	#region ITransaction implementation

	/// <summary>
	/// The left item decides, through CanPush, whether the right item fits its stack.
	/// </summary>
	public bool IsApplyable { get { return _leftItem.CanPush(_rightItem); } }

	public void Complete()
    {
		// No holder add or remove happens here; Push changes the counts, so the destination is
		// only told to refresh.
		_leftItem.Push(_rightItem);
		_destinationHolder.UpdateContainer();
    }
	#endregion

	readonly IItemHoldable _destinationHolder;
	readonly IItemable _leftItem, _rightItem;
}
