/*
 * Serializable snapshot of one item, filled from a live IItemable, another save record, an
 * ItemSelector or an ItemStorageData. Sources with no live item set id and parentId to -1 and
 * basePriceModifier to 1.
 */
using System;

[Serializable]
public class ItemSaveData {
    public ItemSaveData() {
        id = -1;
        parentId = -1;
        itemTypeUID = -1;
        count = 1;
        basePriceModifier = 1f;
    }

    public ItemSaveData(IItemable model) {
        id = model.Id;
        type = model.Type;
        parentId = model.ParentId;
        itemTypeUID = model.BaseTypeID;
        quality = model.Quality;
        count = model.Count;
        basePriceModifier = model.BasePriceModifier;
    }

    public ItemSaveData(ItemSaveData reference) {
        id = reference.id;
        type = reference.type;
        parentId = reference.parentId;
        itemTypeUID = reference.itemTypeUID;
        quality = reference.quality;
        count = reference.count;
        basePriceModifier = reference.basePriceModifier;
    }

    /// <summary>
    /// A selector carries type, base id, quality and count but no instance, so both ids are reset
    /// to -1.
    /// </summary>
    public ItemSaveData(ItemSelector selector) {
        id = -1;
        parentId = -1;
        type = selector.itemType;
        itemTypeUID = selector.itemID;
        quality = selector.quality;
        count = selector.count;
        basePriceModifier = 1f;
    }

    /// <summary>
    /// Storage data names only a type, so quality falls back to Common and count to 1.
    /// </summary>
    public ItemSaveData(ItemStorageData storageData) {
        id = -1;
        parentId = -1;
        type = storageData.itemType;
        itemTypeUID = storageData.itemTypeID;
        quality = EItemQualityType.Common;
        count = 1;
        basePriceModifier = 1f;
    }

    public EItemType type;
    public EItemQualityType quality;

    public Int32 id = -1;
    public Int32 parentId = -1;
    public Int32 itemTypeUID = -1;
    public Int32 count = 1;
    public float basePriceModifier = 1f;
}
