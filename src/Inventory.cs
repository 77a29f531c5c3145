/*
 * Container that starts with every item type allowed, no item limit and no prohibited items, and
 * narrows what it takes through SetRestrictions. Its contents come either from a context through
 * InitWithContext or from saved data through InitContainer. InitContainer recreates, registers and
 * adds each stored item. Whether it reports as a player chest or an enemy inventory depends on
 * whether the character of the person matching its ParentId is player-owned.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Base class for contaner with items in inventory
/// </summary>
public partial class Inventory : Container<InventoryContext, Inventory>
{
    protected int parentId;

    readonly HashSet<EItemType> _allowedTypes;
    readonly HashSet<int> _prohibitedItems;

    public Inventory()
    {
        Id = -1;
        BaseTypeID = -1;

        MaxItems = 0;
        _allowedTypes = new HashSet<EItemType>();
        _prohibitedItems = new HashSet<int>();

        // Fills the allow-list with every declared EItemType, so until SetRestrictions runs only
        // Accepts' own type check limits what is taken.
        List<EItemType> itemTypeValues = new List<EItemType>((EItemType[]) Enum.GetValues(typeof(EItemType)));
        itemTypeValues.ForEach(t => { _allowedTypes.Add(t); });
    }

    public override bool DestroyIfEmpty
    {
        get { return false; }
    }

    public override EItemType Type
    {
        get { return EItemType.Chest; }
    }

    public virtual void InitContainer(ContainerSaveData saveData)
    {
        SetId(saveData.id);
        Game.itemManager.RegisterItem(this);
        // Entries with type UID -1 are skipped. Each created item is registered before AddItem, so
        // a merge into an existing stack removes a registered item from the manager.
        Items = new List<int>();
        for (int i = 0; i < saveData.itemsData.Count; i++)
        {
            if (saveData.itemsData[i].itemTypeUID == -1)
            {
                continue;
            }

            IItemable item = ItemManager.CreateItem(saveData.itemsData[i]);
            if (item != null)
            {
                item.SetParentId(Id);
                Game.itemManager.RegisterItem(item);
                AddItem(item);
            }
            else
            {
                UnityEngine.Debug.LogError("Can't create item with baseID " + saveData.itemsData[i].itemTypeUID +
                                           " for inventory : " + Name);
            }
        }
    }

    public override EItemHolderType HolderType
    {
        get
        {
            // Falls back to PlayerChest when there is no person pool, no person with this ParentId
            // or no character.
            if (Game.personPool != null)
            {
                var p = Game.personPool.PersonById(ParentId);

                if (p != null && p.character != null)
                {
                    return p.character.IsOwnedByPlayer
                        ? EItemHolderType.PlayerChest
                        : EItemHolderType.EnemyInventory;
                }
            }
            return EItemHolderType.PlayerChest;
        }
    }

    public override bool Accepts(IItemable item)
    {
        if (!_allowedTypes.Contains(item.Type))
        {
            return false;
        }

        if (_prohibitedItems.Contains(item.BaseTypeID))
        {
            return false;
        }

        bool alredyInContainer = Contains(item);

        // Even when SetRestrictions allows other types, only melee and ranged weapons, potions,
        // quest items and throwables pass this last check; a Chest is always refused.
        return
            !alredyInContainer &&
            (
                item.Type == EItemType.MeleeWeapon ||
                item.Type == EItemType.RangeWeapon ||
                item.Type == EItemType.Potion ||
                item.Type == EItemType.QuestItem ||
                item.Type == EItemType.ThrowableItem
            );
    }

    public override bool AllowsRemoval(IItemable item = null)
    {
        return true;
    }

    protected override Inventory InitWithContext(InventoryContext context)
    {
        InitItem(context);
        Items = new List<int>(context.Items);
        MaxItems = context.maxItems;
        return this;
    }

    /// <summary>
    /// Moves the first quantity ids from the other container onto the end of this list and
    /// reparents them; unlike AddItem, it neither stacks nor sets Holder. A quantity above the
    /// other container's count throws from GetRange.
    /// </summary>
    public override List<int> AddContainer(Inventory anotherContainer, int quantity)
    {
        List<int> changedItemIds = anotherContainer.Items.GetRange(0, quantity);
        Items.AddRange(changedItemIds);
        foreach (int itemId in changedItemIds)
        {
            Game.itemManager.ItemById(itemId).SetParentId(Id);
        }
        anotherContainer.Items.RemoveRange(0, quantity);
        anotherContainer.UpdateContainer();
        UpdateContainer();
        return changedItemIds;
    }

    public void SetName(string name)
    {
        Name = name;
    }

    /// <summary>
    /// With IsStackable false and MaxCount 1, CanPush never merges anything into an inventory.
    /// </summary>
    public override bool IsStackable
    {
        get { return false; }
    }

    public override int MaxCount
    {
        get { return 1; }
    }

    public void SetRestrictions(List<EItemType> allowedTypes, List<QuestItemRef> prohibitedItems)
    {
        // An empty list leaves the matching set as it was; a non-empty one replaces it entirely.
        if (allowedTypes.Count > 0)
        {
            _allowedTypes.Clear();
            allowedTypes.ForEach(itemType => { _allowedTypes.Add(itemType); });
        }
        if (prohibitedItems.Count > 0)
        {
            _prohibitedItems.Clear();
            prohibitedItems.ForEach(itemRef => { _prohibitedItems.Add(itemRef.itemTypeUID); });
        }
    }

    public static class Factory
    {
        public static Inventory CreateInventory()
        {
            return new Inventory();
        }
    }
}
