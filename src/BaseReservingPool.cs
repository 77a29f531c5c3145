/*
 * Keeps a fixed pool of items split into equal blocks, one block of _maxItemsToReserve slots per
 * keyable key. RegisterAndReserve fills a key's block once through the OnClone or OnCloneWithUri
 * hooks. Retain hands out that block's slots in order and stores the chosen slot index in the
 * keyable's RetainedId. Free steps the block's cursor back and resets RetainedId to -1, and
 * subclasses react through the On* hooks. A key must be registered before Retain returns anything
 * for it, and keys index arrays sized by _maxKeyables.
 */
using System.Runtime.InteropServices;

public class BaseReservingPool<TItem, TArgument> where TItem : class {
    protected readonly int _maxItemsToReserve;
    protected readonly int _maxKeyables;

    private class ReservedItemData {
        public int startIndex;
        public int nextIndexToUse;
    }
    /// <summary>
    /// Per-key cursor data indexed by key; a null entry means the key was never registered.
    /// </summary>
    private readonly ReservedItemData[] _reservedData;
    /// <summary>
    /// Flat storage where key k owns indices k * _maxItemsToReserve up to (k + 1) *
    /// _maxItemsToReserve; with the defaults 10 and 50 the array holds 500 slots and key 3 owns 30
    /// to 39.
    /// </summary>
    private readonly TItem[] _reservedItems;

    public BaseReservingPool() : this(10, 50) {
    }
    public BaseReservingPool(int maxItemsToReserve, int maxKeyables) {
        _maxKeyables = maxKeyables;
        _maxItemsToReserve = maxItemsToReserve;

        _reservedData = new ReservedItemData[_maxKeyables];
        _reservedItems = new TItem[_maxKeyables * _maxItemsToReserve];
    }
    public int MaxItemsToReserve {
        get {
            return _maxItemsToReserve;
        }
    }
    public int MaxKeyables {
        get {
            return _maxKeyables;
        }
    }

    public void RegisterAndReserve(IKeyable keyable, TItem item, string uri = null) {
        ReservedItemData reservedItemData = _reservedData[keyable.Key];
        // Only the first registration of a key fills its block; later calls for the same key
        // ignore item and uri.
        if (reservedItemData == null) {
            reservedItemData = _reservedData[keyable.Key] = new ReservedItemData();
            int start = reservedItemData.nextIndexToUse = reservedItemData.startIndex = keyable.Key * _maxItemsToReserve;
            int end = start + _maxItemsToReserve;
            for (int i = start; i < end; ++i) {
                // A null item means slots are built from the uri instead; the base hooks return
                // null, so slots stay empty unless a subclass overrides them.
                _reservedItems[i] = item == null ? OnCloneWithUri(uri, i) : OnClone(item, i);
            }
        }
    }
    public TItem Retain(IKeyable keyable, [Optional] TArgument inData) {
        int key = keyable.Key;
        if (key >= 0) {
            ReservedItemData reservedItemData = _reservedData[key];
            if (reservedItemData != null) {
                // A keyable already holding an item gives it back first, so one keyable holds at
                // most one item at a time.
                if (keyable.RetainedId != -1) // release if retained
                    Free(keyable);
                int nextIndex = reservedItemData.nextIndexToUse;
                // When the cursor has reached the end of the block, nothing is handed out and null
                // is returned.
                if (nextIndex < reservedItemData.startIndex + _maxItemsToReserve) {
                    keyable.RetainedId = nextIndex;
                    // Post-increment returns the slot at nextIndex and moves the cursor one slot
                    // on.
                    TItem result = _reservedItems[reservedItemData.nextIndexToUse++];
                    OnRetain(result, inData);
                    return result;
                }
            }
        }
        // Reached for a negative key, an unregistered key or an exhausted block.
        return null;
    }
    public TItem GetRetainedItem(IKeyable keyable) {
        int retainedId = keyable.RetainedId;
        // -1 is the marker for nothing retained.
        return retainedId == -1 ? null : _reservedItems[retainedId];
    }
    public bool IsRetaining(IKeyable keyable) {
        return keyable.RetainedId != -1;
    }

    public int Available(IKeyable keyable) {
        ReservedItemData reservedItemData = _reservedData[keyable.Key];
        if (reservedItemData != null) {
            // Slots left equal block end minus cursor; with start 30, cursor 33 and 10 per block
            // this gives 10 - 33 + 30 = 7.
            return _maxItemsToReserve - reservedItemData.nextIndexToUse + reservedItemData.startIndex;
        }
        return 0;
    }
    public void Free(IKeyable keyable) {
        ReservedItemData reservedItemData = _reservedData[keyable.Key];
        int retainedId = keyable.RetainedId;
        if (reservedItemData != null && retainedId != -1) {
            // Only the cursor moves back; the stored item stays in its slot.
            reservedItemData.nextIndexToUse--;
            OnFree(_reservedItems[retainedId], retainedId);
            keyable.RetainedId = -1;
        }
    }

    public void Destroy() {
        // Walks every slot of every key, so null slots of unregistered keys are skipped by the
        // check below.
        for (int i = 0, iCount = _maxKeyables * _maxItemsToReserve; i < iCount; ++i) {
            TItem item = _reservedItems[i];
            if (item != null) {
                OnDestroyItem(item);
                item = null;
            }
        }
        OnDestoryInternal();
    }

    protected virtual void OnDestoryInternal() {
    }
    protected virtual TItem OnCloneWithUri(string uri, int index) {
        return null;
    }
    protected virtual TItem OnClone(TItem item, int index) {
        return null;
    }
    protected virtual void OnRetain(TItem item, TArgument inData) {
    }
    protected virtual void OnFree(TItem item, int index) {
    }
    protected virtual void OnDestroyItem(TItem item) {
    }
}
