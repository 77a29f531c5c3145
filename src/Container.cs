/*
 * Keeps contained items as an ordered list of ids and resolves each one through Game.itemManager
 * whenever its data is needed, as for mass or stacking. AddItem first tries to merge the incoming
 * item into an existing stack. Only if that fails does it link the item, setting its Holder and
 * parent id and listing its id; RemoveItem undoes that link. Each successful change ends in
 * UpdateContainer, which raises OnUpdate.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Model.Item.Interface;
using UnityEngine;

/// <summary>
/// Base class for csontainer item with IItemable items
/// </summary>
public abstract class Container<TContainerContext, TContainer> : Item<TContainerContext, TContainer>, ITradeable, IContainerItem, IItemHoldable
    where TContainerContext : ContainerContext
    where TContainer : Item<TContainerContext, TContainer>
{
    public event Action OnUpdate; 

    protected Container()
    {
        Items = new List<int>();
        DestroyIfEmpty = false;
    }

    public virtual List<int> Items { get; protected set; }
    public virtual bool DestroyIfEmpty { get; set; }
    
    public abstract EItemHolderType HolderType { get; }
    
    public float MaxMass { get; private set; }
    public int MaxItems { get; protected set; }

    public IItemable Current
    {
        get { return null; }
    }

    /// <summary>
    /// Sums the contained items' masses by id lookup; the container's own base mass is left out.
    /// </summary>
    public override float Mass
    {
        get
        {
            float mass = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                mass += Game.itemManager.ItemById(Items[i]).Mass;
            }
            return mass;
        }
    }

    /// <summary>
    /// MaxItems 0 means no limit; with MaxItems 30 and 30 ids listed it returns false.
    /// </summary>
    public bool CanAddItem()
    {
        return MaxItems == 0 || Items.Count < MaxItems;
    }

    public bool Contains(IItemable item)
    {
        return item != null && Items.Contains(item.Id);
    }

    /// <summary>
    /// An item that shares this container's id or is already listed is rejected with a logged error
    /// and no update; capacity and Accepts are not checked here.
    /// </summary>
    public virtual void AddItem(IItemable item)
    {
        if (Id == item.Id)
        {
            Debug.LogError("Item " + item.Name + " have broken ID " + item.Id);
            return;
        }
        if (Items.Contains(item.Id))
        {
            Debug.LogError("Item is already in container!");
            return;
        }
        if (!TryStack(item))
        {
            item.Holder = this;
            Items.Add(item.Id);

            item.SetParentId(Id);
        }

        UpdateContainer();
    }

    /// <summary>
    /// Merges into the first listed item that accepts the whole incoming stack; a merged item is
    /// never listed in this container.
    /// </summary>
    private bool TryStack(IItemable item)
    {
        for (int i = 0, iMax = Items.Count; i < iMax; i++)
        {
            IItemable currentItem = Game.itemManager.ItemById((Items[i]));
            if (currentItem.CanPush(item))
            {
                currentItem.Push(item);
                return true;
            }
        }
        return false;
    }

    public override bool IsInContainer
    {
        get { return false; }
    }

    /// <summary>
    /// Does nothing when the item is not listed; newParent defaults to the invalid id.
    /// </summary>
    public virtual void RemoveItem(IItemable item, int newParent = DefaultConstants.InvalidItemId, bool force = false)
    {
        if (Items.Contains(item.Id))
        {
            Items.Remove(item.Id);
            item.Holder = null;
            item.SetParentId(newParent);

            UpdateContainer();
        }
    }

    public abstract bool Accepts(IItemable item);
    public abstract bool AllowsRemoval(IItemable item = null);
    public abstract List<int> AddContainer(TContainer anotherContainer, int quantity);
    public IInteractableVisitor Interactor { get; set; }

    public void UpdateContainer()
    {
        var handler = OnUpdate;
        if (handler != null) handler();
    }
}
