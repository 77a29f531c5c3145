/*
 * Serializable description of which item to pick: type, base id, quality and count. itemID is -1
 * and count is 1 whenever no source supplies them.
 */
using System;

[Serializable]
public class ItemSelector {
	public ItemSelector() {
		itemID = -1;
		count = 1;
	}

	public ItemSelector(EItemType initType) {
		itemType = initType;
		itemID = -1;
		count = 1;
	}

	public ItemSelector(ItemSelector reference) {
		itemID = reference.itemID;
		itemType = reference.itemType;
		quality = reference.quality;
		count = reference.count;
	}

	/// <summary>
	/// With a null item, only itemID is set. Quality is never copied from the item here and stays
	/// at its default.
	/// </summary>
	public ItemSelector(IItemable item) {
		if (item != null) {
			itemID = item.BaseTypeID;
			itemType = item.Type;
			count = item.Count;
		}
		else
		{
			itemID = -1;
		}
	}

	public ItemSelector(EItemType type, int baseItemID) {
		itemType = type;
		itemID = baseItemID;
		count = 1;
	}

    #region values
    public EItemType itemType;
	public EItemQualityType quality;

	public Int32 itemID = -1;
	public Int32 count = 1;
    #endregion
}
