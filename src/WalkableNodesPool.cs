/// <summary>
/// Fixed-size static pool of WalkableNode objects kept in three parallel arrays, where the first
/// Size - AvailableItemsCount slots are in use and the rest are free. Init must run before Retain
/// or Free. Retain hands out the next free slot unless the same walkable and owner already hold
/// one. Free compacts the used prefix by swapping an owner's slots to its end, so node objects are
/// reused rather than reallocated.
/// </summary>
public static class WalkableNodesPool
{
    private static int _size;
    private static int _availableItemsCount;
    private static int[] _ownersIds;
    private static IWalkable[] _walkables;
    private static WalkableNode[] _nodes;

    public static int Size
    {
        get
        {
            return _size;
        }

        private set
        {
            _size = value;
        }
    }

    public static int AvailableItemsCount
    {
        get
        {
            return _availableItemsCount;
        }

        private set
        {
            _availableItemsCount = value;
        }
    }

    public static void Init(int poolSize)
    {
        // Running Init again discards all earlier nodes and ownership.
        AvailableItemsCount = Size = poolSize;
        _ownersIds = new int[poolSize];
        _walkables = new IWalkable[poolSize];
        _nodes = new WalkableNode[poolSize];
        for (int i = 0; i < _size; i++)
        {
            _nodes[i] = new WalkableNode();
        }
    }

    public static void FillArray<T>(T[] array, T value)
    {
        for (int i = 0, count = array.Length; i < count; i++)
        {
            array[i] = value;
        }
    }

    public static WalkableNode Retain(IWalkable walkable, int ownerId, WalkableNode destination, bool selfDestination = true)
    {
        // pos is the first free slot; when it equals Size the pool is full and, without an
        // existing match, null is returned.
        int pos = _size - _availableItemsCount;
        WalkableNode node = FindNodeByWalkableAndId(walkable, ownerId);
        if (node == null && pos < _size)
        {
            node = _nodes[pos];
            // A null destination points the node at itself unless selfDestination is false.
            if (destination == null && selfDestination)
            {
                destination = node;
            }
            _availableItemsCount--;
            node.Init(walkable, destination, ownerId, EGraphKind.Bidriectional);
            _walkables[pos] = walkable;
            _ownersIds[pos] = ownerId;
        }
        return node;
    }

    public static void Free(int ownerId)
    {
        if (_availableItemsCount < _size)
        {
            int pos = _size - _availableItemsCount;
            // Walks the used prefix backwards, moving each slot owned by ownerId to the current
            // end and shrinking the prefix. Example: owners [A, B, A] with A freed end as [B, A,
            // A] with one slot in use.
            for (int i = pos - 1; i >= 0; i--)
            {
                if (_ownersIds[i] == ownerId)
                {
                    if (i < pos - 1)
                    {
                        Shuffle(i, pos - 1);
                    }
                    pos--;
                    _availableItemsCount++;
                }
            }
        }
    }

    /// <summary>
    /// Swaps all three arrays together so node, walkable and owner stay aligned.
    /// </summary>
    private static void Shuffle(int currentIndex, int lastIndex)
    {
        var tmpNode = _nodes[lastIndex];
        _nodes[lastIndex] = _nodes[currentIndex];
        _nodes[currentIndex] = tmpNode;
        var tmpWalkable = _walkables[lastIndex];
        _walkables[lastIndex] = _walkables[currentIndex];
        _walkables[currentIndex] = tmpWalkable;
        var tmpOwnerId = _ownersIds[lastIndex];
        _ownersIds[lastIndex] = _ownersIds[currentIndex];
        _ownersIds[currentIndex] = tmpOwnerId;
    }

    private static WalkableNode FindNodeByWalkableAndId(IWalkable walkable, int ownerId)
    {
        int count = _size - _availableItemsCount;
        for (int i = 0; i < count; i++)
        {
            if (_walkables[i] == walkable && _ownersIds[i] == ownerId)
            {
                return _nodes[i];
            }
        }
        return null;
    }
}
