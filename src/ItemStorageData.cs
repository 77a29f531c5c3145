/*
 * Serializable catalog entry for an item type with its scene object and permissions. Copying
 * shares the GameObject reference but builds fresh ItemPermissions.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemStorageData {
    public ItemStorageData() {
        itemTypeID = -1;
        permissions = new ItemPermissions();
    }

    public ItemStorageData(ItemStorageData other) {
        name = other.name;
        itemTypeID = other.itemTypeID;
        itemType = other.itemType;
        reference = other.reference;
        permissions = new ItemPermissions(other.permissions);
    }

    public string name;
    public int itemTypeID;
    public EItemType itemType;
    public GameObject reference;
    public ItemPermissions permissions;
}
