/*
 * Models a five-slot belt inventory where the slots, not the belt, take and release items. The
 * constructor builds each BeltItemSlot, gives it the visitor and links its OnUpdate to
 * UpdateContainer, so a change in any slot refreshes the belt. Items reports one entry per slot,
 * and SetId pushes the belt id into every slot. InitContainer refills the slots by position from
 * saved data. Destroy unhooks and drops the slots, after which Items returns an empty list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Belt: Inventory
{
	public const int MaxItemsInBelt = 5;

	public  Belt(IInteractableVisitor visitor)
	{
		MaxItems =  MaxItemsInBelt;

		Holders = new BeltItemSlot[MaxItems];
		for (int i = 0; i < Holders.Length; i++) 
		{
			BeltItemSlot itemHolder = new BeltItemSlot();
			itemHolder.Interactor = visitor;
			itemHolder.OnUpdate += UpdateContainer;
			Holders[i] = itemHolder;
		}
	}

	public BeltItemSlot [] Holders 
	{
		get;
		private set;
	}
	public override List<int> Items
	{
		get
		{
			// Keeps slot order and writes -1 for an empty slot: id 12 in slot 0 with the rest
			// empty gives [12, -1, -1, -1, -1].
			List<int> itemsIds = new List<int> ();
			if(Holders == null)
			{
				return itemsIds;
			}
			foreach (var holder in Holders) 
			{
				if (holder != null && holder.Current != null) 
				{
					itemsIds.Add (holder.Current.Id);
				} 
				else
				{
					itemsIds.Add (-1);
				}
			}
			return itemsIds;
		}
	}

	public override void SetId(int id)
	{
		base.SetId (id);
		for (int i = 0; i < Holders.Length; i++) 
		{
			// Keeps each slot's ParentId equal to the belt id, which is the parent the slots'
			// items carry.
			Holders [i].ParentId = id;
		}
	}

	public BeltItemSlot this [int index] 
	{
		get {
			// An index at or past the slot count yields null instead of a slot.
			if (Holders.Length > index) {
				return Holders [index];
			} else {
				return null;
			}
		}
	}
	public override EItemHolderType HolderType 
	{
		get 
		{
			return EItemHolderType.PlayerChest;
		}
	}

	public override bool Accepts(IItemable item)
	{
		var isConsumable = item is IConsumable;
		var isThrowable = item is IThrowable;
		return isConsumable || isThrowable;
	}

	public override void AddItem(IItemable item)
	{
		// Adds and removes on the whole belt are refused; callers go through a slot taken from the
		// indexer.
		throw new NotImplementedException ("Use belt[index].AddItem() instead");
	}

	public override void RemoveItem(IItemable item, int newParentId, bool force=false)
	{
		throw new NotImplementedException ("Use item.Holder.RemoveItem(item) or belt[index].Remove()  instead");
	}
	/// <summary>
	/// Clear all items from Holders
	/// </summary>
	public void Clear()
	{
		if (Holders != null)
		{
			for (int i = 0; i < Holders.Length; ++i) 
			{
				IItemable item = Holders[i].Current;
				if (item != null)
				{
					// Each item first leaves its holder with parent id -1, then the item manager
					// drops it.
					item.Holder.RemoveItem(item, -1, false);
					Game.itemManager.Remove(item);
				}
			}
		}
	}

	public override void InitContainer(ContainerSaveData saveData)
	{
		SetId(saveData.id);
		Game.itemManager.RegisterItem(this);

		for (int i = 0; i < saveData.itemsData.Count; ++i) 
		{
			// An itemTypeUID of -1 marks an empty slot, the same -1 that Items writes, so saved
			// entry i is loaded into slot i.
			if(saveData.itemsData[i].itemTypeUID == -1)
			{
				//Для пустых слотов добавления предмета не происходит 
				continue;
			}

			IItemable item = ItemManager.CreateItem(saveData.itemsData[i]);
			if (item != null) 
			{
				// The item gets the belt id as its parent before it is registered and placed in
				// its slot.
				item.SetParentId (Id);
				Game.itemManager.RegisterItem (item);
				Holders [i].AddItem (item);
			} 
			else
			{
				Debug.LogError ("Can't create item with baseID " + saveData.itemsData[i].itemTypeUID + " for Belt : " + Name);
			}
		}
	}

	/// <summary>
	/// Уничтожает пояс: отписывается от слотов и очищает их.
	/// </summary>
	public override void Destroy ()
	{
		if (Holders != null) 
		{
			for (int i = 0; i < Holders.Length; i++) 
			{
				Holders [i].OnUpdate -= UpdateContainer;
				Holders [i] = null;
			}
		}
		Holders = null;
	}
}

public class BeltItemSlot : ItemSlotHolder
{

	public BeltItemSlot(){}

	public override bool Accepts(IItemable item)
	{
		var isConsumable = item is IConsumable;
		var isThrowable = item is IThrowable;
		// Besides the type check, a slot takes items only while Game.IsStation is true.
		return (isConsumable || isThrowable) && Game.IsStation;
	}

	public override void AddItem(IItemable item)
	{
		base.AddItem (item);
		if (item is IThrowable) 
		{
			var thowable = item as ThrowableWeapon;
			if (thowable != null) 
			{
				// When the slot's Interactor is a Character, that character becomes the throwable
				// weapon's SkillsProvider, and RemoveItem clears it again.
				var character = Interactor as Character;
				if (character != null) 
				{
					thowable.SkillsProvider = character;
				}
			}
		}
	}

	public override void RemoveItem(IItemable item, int parentId, bool force = false)
	{
		base.RemoveItem (item, parentId, force);
		if (item is IThrowable) 
		{
			var thowable = item as ThrowableWeapon;
			if (thowable != null) 
			{
				thowable.SkillsProvider = null;
			}
		}
	}
}
