/*
 * Keeps the list of item definitions on a component loaded from Resources and served as a lazy
 * singleton. Each definition pairs a type UID and item type with a prefab reference and
 * permissions. Initialize builds two lookups from that list: a map from UID to entry and, for
 * weapons, one map per EWeaponType. While the game is playing, lookups by UID use the map;
 * otherwise they scan the storage list. Typed helpers read the holder component on an entry's
 * prefab and write the entry's UID into its context before returning it. Fini discards the loaded
 * instance and maps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Base class for Item databse. contains all items with context info, reference, item UID
/// </summary>
public class ItemDataBase : MonoBehaviour
{
    private const string DatabasePath = "Database/System/ItemDatabase";
    /// <summary>
    /// One map per weapon type, indexed by the enum's int value and filled only by Initialize.
    /// </summary>
    public Dictionary<int, ItemStorageData>[] weaponMap;

    public List<ItemStorageData> storage;

    public ItemSelector playerChest = new ItemSelector(EItemType.Chest);
    public ItemSelector defaultSecondaryWeapon = new ItemSelector(EItemType.MeleeWeapon);

    private Dictionary<int, ItemStorageData> _map;

    private static ItemDataBase _instance;

    private bool _useMap = true;

    /// <summary>
    /// Shared result list that both store queries clear and reuse.
    /// </summary>
    private readonly List<ItemStorageData> _resultStoreItems = new List<ItemStorageData>();

    /// <summary>
    /// Discards the current instance and maps, then rebuilds them from freshly loaded storage, so
    /// each call pays for a full rebuild.
    /// </summary>
    public Dictionary<int, ItemStorageData> GetMap()
    {
        Fini();
        Initialize();

        return _map;
    }

    public static ItemDataBase Instance
    {
        get
        {
            // Loads the prefab and takes its component on first use. The maps are built only in
            // play mode. The field is set before Initialize runs, so Initialize's own use of
            // Instance does not reload.
            if (_instance == null)
            {
                _instance = ((GameObject) Resources.Load(DatabasePath, typeof(GameObject))).GetComponent<ItemDataBase>();
                if (Application.isPlaying) Initialize();
            }

            return _instance;
        }
    }

    public static void Initialize()
    {
        // Runs once per loaded instance; later calls do nothing until Fini clears the map.
        if (Instance._map == null)
        {
            List<ItemStorageData> itemDatabase = Instance.storage;
            Instance._map = new Dictionary<int, ItemStorageData>(itemDatabase.Count);
            for (int i = 0, iMax = itemDatabase.Count; i < iMax; i++)
            {
                // Dictionary.Add throws on a repeated itemTypeID, so every storage entry needs a
                // distinct UID.
                Instance._map.Add(itemDatabase[i].itemTypeID, itemDatabase[i]);
            }

            // Sized by the number of EWeaponType values and indexed by their int value, which
            // requires those values to run from 0 without gaps.
            Instance.weaponMap = new Dictionary<int, ItemStorageData>[Enum.GetValues(typeof(EWeaponType)).Length];
            for (int i = 0, iMax = Instance.weaponMap.Length; i < iMax; i++)
            {
                Instance.weaponMap[i] = new Dictionary<int, ItemStorageData>();
            }

            foreach (var itemStorageData in Instance._map)
            {
                if (itemStorageData.Value.itemType == EItemType.MeleeWeapon ||
                    itemStorageData.Value.itemType == EItemType.RangeWeapon)
                {
                    // Every melee or ranged entry needs a reference carrying a WeaponHolder for
                    // this lookup to succeed.
                    var weaponContext = itemStorageData.Value.reference.GetComponent<WeaponHolder>().Context;
                    Instance.weaponMap[(int) weaponContext.weaponType].Add(itemStorageData.Key, itemStorageData.Value);
                }
            }
        }
    }

    public static void Fini()
    {
        // Reading Instance here loads the asset if none is held, so _instance is set before the
        // following lines clear it.
        if (Instance != null && Instance._map != null)
        {
            Instance._map.Clear();
        }

        _instance._map = null;
        _instance = null;
    }

    /// <summary>
    /// Highest itemTypeID in storage plus one: UIDs 3, 7 and 5 give 8, and an empty list gives 1.
    /// </summary>
    public static int NextUID
    {
        get
        {
            int uid = 0;
            for (int i = 0, iMax = Instance.storage.Count; i < iMax; i++)
            {
                ItemStorageData item = Instance.storage[i];
                if (item.itemTypeID > uid)
                {
                    uid = item.itemTypeID;
                }
            }

            return uid + 1;
        }
    }

    public static ItemStorageData GetItem(ItemSelector selector)
    {
        return GetItem(selector.itemID);
    }

    public static ItemStorageData GetItem(int typeUID)
    {
        // In play mode the map answers directly and returns an entry even if its reference is
        // null; outside play mode the scan skips entries without a reference.
        if (Application.isPlaying && Instance._useMap)
        {
            if (Instance._map.ContainsKey(typeUID))
            {
                return Instance._map[typeUID];
            }
            else if (typeUID > 0)
            {
                // Only positive UIDs are reported as unknown, so 0 or -1 return null silently.
                Debug.LogError("Unknown item UID: " + typeUID);
            }
            return null;
        }

        for (int i = 0, iMax = Instance.storage.Count; i < iMax; i++)
        {
            var item = Instance.storage[i];
            if (item.itemTypeID == typeUID && item.reference != null)
            {
                return item;
            }
        }
        if (typeUID > 0)
        {
            Debug.LogError("Unknown item UID: " + typeUID);
        }

        return null;
    }

    public static ItemContext GetItemContext(int typeUID)
    {
        ItemStorageData item = null;
        if (Application.isPlaying && Instance._useMap)
        {
            // Unlike GetItem, the map indexer here throws for a UID that is not in the map.
            item = Instance._map[typeUID];
        }
        else
        {
            for (int i = 0, iMax = Instance.storage.Count; i < iMax; i++)
            {
                ItemStorageData iteratedItem = Instance.storage[i];
                if (iteratedItem.itemTypeID == typeUID)
                {
                    item = iteratedItem;
                    break;
                }
            }
        }

        if (item != null && item.reference != null)
        {
            // Each case asks GetItem<THolder,TContext> for the holder, which looks the entry up
            // again and writes the UID into the context; throwables share the weapon holder, and
            // big turrets share the turret holder.
            switch (item.itemType)
            {
                case EItemType.EconomyItem:
                    EconomyItemHolder economyHolder = GetItem<EconomyItemHolder, EconomyItemContext>(typeUID);
                    if (economyHolder != null)
                    {
                        return economyHolder.Context;
                    }
                    break;
                case EItemType.Chest:
                    ChestHolder chest = GetItem<ChestHolder, ChestContext>(typeUID);
                    if (chest != null)
                    {
                        return chest.Context;
                    }
                    break;
                case EItemType.QuestItem:
                    QuestItemHolder questItem = GetItem<QuestItemHolder, QuestItemContext>(typeUID);
                    if (questItem != null)
                    {
                        return questItem.Context;
                    }
                    break;
                case EItemType.MeleeWeapon:
                case EItemType.RangeWeapon:
                    WeaponHolder weaponHolder = GetItem<WeaponHolder, WeaponContext>(typeUID);
                    if (weaponHolder != null)
                    {
                        return weaponHolder.Context;
                    }
                    break;
                case EItemType.ThrowableItem:
                    WeaponHolder throwableItemHolder = GetItem<WeaponHolder, WeaponContext>(typeUID);
                    if (throwableItemHolder != null)
                    {
                        return throwableItemHolder.Context;
                    }
                    break;
                case EItemType.Potion:
                    PotionHolder potionHolder = GetItem<PotionHolder, PotionContext>(typeUID);
                    if (potionHolder != null)
                    {
                        return potionHolder.Context;
                    }
                    break;
                case EItemType.Turret:
                    TurretContextHolder turretContextHolder = GetItem<TurretContextHolder, TurretContext>(typeUID);
                    if (turretContextHolder != null)
                    {
                        return turretContextHolder.Context;
                    }
                    break;
                case EItemType.BigTurret:
                    TurretContextHolder bigTurretContextHolder = GetItem<TurretContextHolder, TurretContext>(typeUID);
                    if (bigTurretContextHolder != null)
                    {
                        return bigTurretContextHolder.Context;
                    }
                    break;
                case EItemType.BigItem:
                    BigItemContextHolder bigItemContextHolder = GetItem<BigItemContextHolder, BigItemContext>(typeUID);
                    if (bigItemContextHolder != null)
                    {
                        return bigItemContextHolder.Context;
                    }
                    break;
                case EItemType.Carriage:
                    CarriageHolder carriageContextHolder = GetItem<CarriageHolder, CarriageContext>(typeUID);
                    if (carriageContextHolder != null)
                    {
                        return carriageContextHolder.Context;
                    }
                    break;
                case EItemType.Assortment:
                    // Assortment reads the holder's context field directly, so its UID is not
                    // written.
                    AssortmentHolder assortmentContextHolder = item.reference.GetComponent<AssortmentHolder>();
                    if (assortmentContextHolder != null)
                    {
                        return assortmentContextHolder.context;
                    }
                    break;
                default:
                    // Types without a case are logged and yield null.
                    Debug.LogError("Item database don't contain item of this type " + item.itemType);
                    break;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first entry with this name and a prefab reference, or null.
    /// </summary>
    public static ItemStorageData FindItem(string name)
    {
        for (int i = 0, iMax = Instance.storage.Count; i < iMax; i++)
        {
            ItemStorageData item = Instance.storage[i];
            if (item.reference != null && item.name == name)
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Matches by prefab reference and returns that entry's UID, or -1 when none matches.
    /// </summary>
    public static int FindItem(GameObject reference)
    {
        for (int i = 0, iMax = Instance.storage.Count; i < iMax; i++)
        {
            ItemStorageData item = Instance.storage[i];
            if (item.reference != null && item.reference == reference)
            {
                return item.itemTypeID;
            }
        }

        return -1;
    }

    /// <summary>
    /// Collects the contexts of one item type whose permissions allow gameLevel, or all of them
    /// when dontCheckLevel is set. Each entry's prefab must carry THolder, and each context gets
    /// its entry's UID written in.
    /// </summary>
    public static List<TContext> GetItems<THolder, TContext>(EItemType itemsType, int gameLevel, bool dontCheckLevel = false)
        where THolder : ItemHolder<TContext>
        where TContext : ItemContext
    {
        var result = new List<TContext>();
        for (int i = 0, iMax = Instance.storage.Count; i < iMax; i++)
        {
            ItemStorageData item = Instance.storage[i];
            if (item.itemType == itemsType && item.reference != null)
            {
                if (dontCheckLevel || item.permissions.AllowedAtGamelevel(gameLevel))
                {
                    TContext context = item.reference.GetComponent<THolder>().Context;
                    context.itemUID = item.itemTypeID;

                    result.Add(context);
                }
            }
        }

        return result;
    }
    
    /// <summary>
    /// Same as the level-filtered overload but without the permission check.
    /// </summary>
    public static List<TContext> GetItems<THolder, TContext>(EItemType itemsType)
        where THolder : ItemHolder<TContext>
        where TContext : ItemContext
    {
        var result = new List<TContext>();
        for (int i = 0, iMax = Instance.storage.Count; i < iMax; i++)
        {
            ItemStorageData item = Instance.storage[i];
            if (item.itemType == itemsType && item.reference != null)
            {
                TContext context = item.reference.GetComponent<THolder>().Context;
                context.itemUID = item.itemTypeID;

                result.Add(context);
            }
        }

        return result;
    }

    /// <summary>
    /// Reads from weaponMap, so Initialize must have run. Keeps entries that are allowed in store,
    /// of the wanted item type, with a reference and with Allowed permissions.
    /// </summary>
    public static List<ItemStorageData> GetStoreWeaponItems(EItemType itemsType, EWeaponType weaponType, int gameLevel, Person.ERace race)
    {
        Instance._resultStoreItems.Clear();
        var map = Instance.weaponMap[(int)weaponType];

        foreach (var weaponItem in map)
        {
            var item = weaponItem.Value;
            if (item.permissions.allowedInStore && item.itemType == itemsType && item.reference != null)
            {
                if (item.permissions.Allowed)
                {
                    Instance._resultStoreItems.Add(item);
                }
            }
        }

        // Returns the shared list itself, which the next call to either store query clears, so
        // callers must copy it to keep the results.
        return Instance._resultStoreItems;
    }

    /// <summary>
    /// Same filters as the weapon query, but over the whole storage list.
    /// </summary>
    public static List<ItemStorageData> GetStoreItems(EItemType itemsType, int gameLevel, Person.ERace race)
    {
        Instance._resultStoreItems.Clear();
        for (int i = 0, iMax = Instance.storage.Count; i < iMax; i++)
        {
            ItemStorageData item = Instance.storage[i];
            if (item.permissions.allowedInStore && item.itemType == itemsType && item.reference != null)
            {
                if (item.permissions.Allowed)
                {
                    Instance._resultStoreItems.Add(item);
                }
            }
        }

        return Instance._resultStoreItems;
    }

    /// <summary>
    /// Looks up the entry, fetches its T component and writes the UID into the context; a missing
    /// component is logged and yields null, as does an unknown UID.
    /// </summary>
    public static T GetItem<T, TContext>(int typeUID)
      where T : ItemHolder<TContext>
      where TContext : ItemContext
    {
        var item = GetItem(typeUID);
        if (item != null && item.reference != null)
        {
            var holder = item.reference.GetComponent<T>();
            if (holder != null)
            {
                holder.Context.itemUID = typeUID;
                return holder;
            }
            else
            {
                Debug.LogError("Can't get " + typeof(T) + "component from item reference! UID: " + typeUID);
            }
        }

        return null;
    }
}
