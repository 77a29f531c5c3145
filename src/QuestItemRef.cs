/*
 * Serializable pair of an item type UID and a quantity. The UID defaults to -1 and the quantity to
 * 1.
 */
using System;

[System.Serializable]
public class QuestItemRef {
    public int itemTypeUID = -1;
    public int quantity = 1;

    public QuestItemRef() {
    }

    public QuestItemRef( QuestItemRef other ) {    //copy constructor
        itemTypeUID = other.itemTypeUID;
        quantity = other.quantity;
    }

    public QuestItemRef( int itemUID, int quantity = 1 ) {
        itemTypeUID = itemUID;
        this.quantity = quantity;
    }
}
