/*
 * Holder of one current item: checks whether it accepts an item or allows removing one, adds and
 * removes items, refreshes its container, and carries an interactor.
 */
using UnityEngine;

public interface IItemHoldable
{
    IItemable Current { get; }
    EItemHolderType HolderType { get; }
    bool Accepts(IItemable item);
    bool AllowsRemoval(IItemable item = null);
    void AddItem(IItemable item);
    void RemoveItem(IItemable item, int parentId = DefaultConstants.InvalidItemId, bool force = false);
    void UpdateContainer();

    IInteractableVisitor Interactor { get; set; }
}
