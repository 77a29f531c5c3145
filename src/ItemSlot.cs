/*
 * Turns an item dropped on a slot into a transaction object. It chooses replace, buy, unstack or
 * move from the slot's current item, the origin holder type and the stack count.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ItemSlot : MonoBehaviour, IEventSystemHandler, IItemDropHandler
{
	private IItemHoldable _holder;

	/// <summary>
	/// Must run before OnDropItem, which reads _holder. It also makes sure this object's
	/// ItemDropHandler points back here.
	/// </summary>
	public void SetHolder(IItemHoldable holder)
	{
		ItemDropHandler dropHandler = gameObject.GetComponent<ItemDropHandler>();
		if (dropHandler == null)
		{
			dropHandler = gameObject.AddComponent<ItemDropHandler>();
		}

		dropHandler.handler = this;
		this._holder = holder;
	}

	public IItemHoldable Holder
	{
		get { return _holder; }
	}

	public ITransaction OnDropItem(IItemable item, IItemHoldable origin)
	{
		// An item with the default secondary weapon id counts as an empty slot, so the drop moves
		// rather than replaces.
		if (_holder.Current != null && _holder.Current.Id != DefaultConstants.DefaultSecondaryWeaponId)
		{
			if (origin.HolderType != EItemHolderType.MarketChest)
			{
				if (item.Count == 1)
				{
					return new ReplaceItemTransaction(item, _holder.Current, origin, _holder);
				}
				// Reached for any count other than 1, without checking IsStackable.
				return new UnstackAndReplaceTransaction(item, _holder.Current, origin, _holder);
			}
			else
			{
				return new ReplaceAndBuyTransaction(item, _holder.Current, origin, _holder);
			}
		}else
		{
			if (item.IsStackable && item.Count > 1)
			{
				return new UnstackItemAndMove(item, origin, _holder);
			}else
			{
				return new MoveItemTransaction(item, origin, _holder);
			}
		}
	}
}
