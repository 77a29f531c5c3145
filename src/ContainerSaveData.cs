/*
 * Serializable snapshot of a container, holding one ItemSaveData per listed slot.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ContainerSaveData : ItemSaveData
{
	public List<ItemSaveData> itemsData;

	public ContainerSaveData()
	{
		this.itemsData = new List<ItemSaveData>();
		type = EItemType.Chest;
		parentId = -1;
	}
		/// <summary>
		/// Copies only the id, type, parent and type UID fields, plus a new list over the same
		/// entries.
		/// </summary>
		public ContainerSaveData(ContainerSaveData reference)
		{
			id = reference.id;
			type = reference.type;
			parentId = reference.parentId;
			itemTypeUID = reference.itemTypeUID;
			this.itemsData = new List<ItemSaveData>(reference.itemsData);
		}

		public ContainerSaveData(IContainerItem model)
		: base(model)
	{
		this.itemsData = new List<ItemSaveData>();

		foreach (var item in model.Items)
		{
			// A -1 slot is saved as a blank ItemSaveData so it still takes a place; an id the
			// manager can't resolve is logged and dropped.
			if (item != -1)
			{
				var itemh = Game.itemManager.ItemById(item);
				if (itemh == null)
				{
					Debug.LogError("Null item in the chest! ID: " + item);
				}
				else
				{
					this.itemsData.Add(new ItemSaveData(itemh));
				}
			}
			else
			{
				this.itemsData.Add(new ItemSaveData());
			}
		}

	}


}
