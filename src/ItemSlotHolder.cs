/*
 * A holder with room for one item of one accepted type. It refuses adds and removals while
 * Game.IsAction is set. Adding and removing rewrite the item's Holder and parent id and raise
 * events that listeners use to refresh.
 */
using System.Diagnostics.CodeAnalysis;

public class ItemSlotHolder : IItemHoldable {
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    private IItemable _item;

    public event OnUpdate OnUpdate;
    public event OnAdd OnAddItem;
    public event OnAdd OnRemoveItem;
    public event OnAfterRemove OnAfterRemoveItem;

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    private readonly EItemType _acceptableType;

    #region getters
    public int ParentId { get; set; }

    public IItemable Current {
        get { return _item; }
    }

    public EItemHolderType HolderType {
        get { return EItemHolderType.Slot; }
    }

    public ItemSlotHolder() {
        ParentId = -1;
    }
    public ItemSlotHolder(EItemType acceptableType) : this() {
        _acceptableType = acceptableType;
    }

    public virtual bool Accepts(IItemable item) {
        bool result = item.Type == _acceptableType && !Game.IsAction;
        return result;
    }

    public bool AllowsRemoval(IItemable item = null) {
        return !Game.IsAction;
    }

    /// <summary>
    /// Does not call Accepts, and any item already held is replaced without its removal events
    /// firing.
    /// </summary>
    public virtual void AddItem(IItemable item) {
        item.Holder = this;
        _item = item;
        _item.SetParentId(ParentId);
        if(OnAddItem != null) {
            OnAddItem(item);
        }
        if (OnUpdate != null) OnUpdate();
    }

    /// <summary>
    /// Runs only when the argument is the held item or force is set; with force, whatever is held
    /// is removed. OnRemoveItem fires while the item still belongs here, OnAfterRemoveItem once the
    /// slot is empty, then OnUpdate.
    /// </summary>
    public virtual void RemoveItem(IItemable item, int parentId = DefaultConstants.InvalidItemId, bool force = false) {
        if(_item == item || force) {
            if(OnRemoveItem != null) {
                OnRemoveItem(_item);
            }
            _item.Holder = null;
            _item.SetParentId(parentId);
            _item = null;
            if(OnAfterRemoveItem != null) {
                OnAfterRemoveItem();
            }
            if (OnUpdate != null) OnUpdate();
        }
    }

    public IInteractableVisitor Interactor { get; set; }
    #endregion

    public void UpdateContainer() {
        if (OnUpdate != null) {
            OnUpdate();
        }
    }
}
