/*
 * Builds item descriptions and manages item slot views. ItemInfo entries, typed by their enum, are
 * turned into text by ItemInfoToString. Views come from a pool that Init must create first:
 * CreateItemView takes an inactive pooled controller or instantiates the slot prefab, Retain
 * deactivates it and parks it under ItemsPoolHolder, and Fini destroys every pooled view and drops
 * the list. The remaining helpers pick a random store item for a level clamped around the player's
 * and pass consumable items to their holder's interactor.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


/// <summary>
/// описание элемента информации, из которого будет строится вывод о предмете
/// </summary>
public class ItemInfo
{
    /// <summary>
    /// The entry type picks the output format in ItemInfoToString; Button has no case of its own
    /// there, so it is printed like Basic as caption, separator and value.
    /// </summary>
    public enum Type
    {
        Basic,
        AdvancedWeapon,
        Comparsion,
        Button,
        EmptyLine,
        Caption
    }

    /// <summary>
    /// The caption-only constructor keeps Basic with a null value, so ItemInfoToString prints it as
    /// "caption: " because concatenating null adds nothing.
    /// </summary>
    public Type itemInfoType = Type.Basic;
    public string caption = null;
    public string value = null;
    public AdvancedWeaponData advancedWeaponData = null;
    public string comparationValue = null;
    public int comparationResult = 0;
    public OnItemInfoButtonClick onButtonClick = null;

    public ItemInfo(string fieldCaption)
    {
        caption = fieldCaption;
    }

    public ItemInfo(string fieldCaption, string fieldValue, Type infoType = Type.Basic)
    {
        caption = fieldCaption;
        value = fieldValue;
        itemInfoType = infoType;
    }

    public ItemInfo(string fieldCaption, AdvancedWeaponData advWeaponData)
    {
        itemInfoType = Type.AdvancedWeapon;
        caption = fieldCaption;
        advancedWeaponData = advWeaponData;
    }

    public ItemInfo(string fieldCaption, string fieldValue, string comparedValue)
    {
        caption = fieldCaption;
        value = fieldValue;
        itemInfoType = Type.Comparsion;
        comparationValue = comparedValue;
    }

    /// <summary>
    /// One shared instance: every list that adds ItemInfo.EmptyLine holds the same object, so
    /// changing its fields changes all of them.
    /// </summary>
    public static ItemInfo EmptyLine = new ItemInfo(string.Empty, string.Empty, Type.EmptyLine);
}

/// <summary>
/// Упрощённая версия ItemInfo.
/// </summary>
public class ItemInfoShort
{
    public string caption = null;

    public string value = null;

    public ItemInfoShort(string caption, string value)
    {
        this.caption = caption;
        this.value = value;
    }
}

/// <summary>
/// Статический helper для работы с предметами: вью-заглушки, описание, генерация и использование предметов
/// </summary>
public static class ItemHelper
{
    #region For ItemsPool (for garbage collection)
    /// <summary>
    /// Null until Init runs. It holds every controller created while pooling is on, active or
    /// retained; the isActive flag tells them apart.
    /// </summary>
    private static List<ItemUIController> _itemsUIControllerPool = null;
    private static GameObject _itemsPoolHolder = null;
    private static bool _drawDebug = false;

    /// <summary>
    /// When false, GetItemController always instantiates a new view and Retain destroys views
    /// instead of parking them.
    /// </summary>
    private static bool allowItemPool = true;
    #endregion

    /// <summary>
    /// Clearing only forgets the tracked controllers and does not destroy their GameObjects, so
    /// views created before a repeated Init are no longer reused or retained.
    /// </summary>
    public static void Init() {
        if (_itemsUIControllerPool == null) {
            _itemsUIControllerPool = new List<ItemUIController>();
        } else {
            _itemsUIControllerPool.Clear();
        }
    }

    public static void Fini() {
        //destroy retained items
        if (_itemsUIControllerPool != null && _itemsUIControllerPool.Count > 0) {
            // Unity's overloaded null check also treats already destroyed views, for example ones
            // lost with their scene, as null, so they are skipped.
            for (int i = _itemsUIControllerPool.Count - 1; i >= 0; i--) {
                if (_itemsUIControllerPool[i] != null) {
                    MonoBehaviour.Destroy(_itemsUIControllerPool[i].gameObject);
                }
            }
        }
        // After this, GetItemController logs a warning and returns views that are not tracked, and
        // Retain destroys such views instead of pooling them.
        _itemsUIControllerPool = null;
    }

    /// <summary>
    /// Всех ItemController'ов (заглушки вывода предметов) нужно закинуть под одну иерархию.
    /// Корень иерархии - ItemsPoolHolder
    /// </summary>
    public static GameObject ItemsPoolHolder
    {
        get
        {
            if (_itemsPoolHolder == null)
            {
                // Created lazily; if the holder is destroyed, for example on a scene change, the
                // Unity null check makes the next access create a new one.
                _itemsPoolHolder = new GameObject("ItemsPoolHolder");                
            }
            return _itemsPoolHolder;
        }
    }

    /// <summary>
    /// Создаёт вью-заглушку для предмета
    /// </summary>
    /// <param name="item">Предмет для отображения</param>
    /// <param name="parent">Трансформ родительского объекта</param>
    /// <param name="holder">Владелец предмета (инвентарь, магазин и т.д.)</param>
    /// <param name="showPriceTag">Показывать ценник с стоимостью предмета?</param>
    /// <param name="allowToDrag">Разрешено ли переносить предмет в UI?</param>
    public static ItemUIController CreateItemView(IItemable item, Transform parent, IItemHoldable holder, bool showPriceTag, bool allowToDrag)
    {
        if (_drawDebug)
            Debug.Log("Get item controller for " + item.Name);
        bool isRetainedItem;
        ItemUIController controller = GetItemController(out isRetainedItem);
        if (_drawDebug)
        {
            if (isRetainedItem)
                Debug.Log("Return retained item for " + item.Name);
            else
                Debug.Log("Generate new itemController for " + item.Name);
        }
        // worldPositionStays is false so the view keeps its prefab-local layout under the new
        // parent; the scale is then reset to one.
        controller.transform.SetParent(parent, false);
        controller.transform.localScale = Vector3.one;
        controller.Init(item, holder, showPriceTag, allowToDrag);
        // Reused controllers were activated already; this covers freshly instantiated prefabs, and
        // it runs after Init has filled in the view.
        controller.gameObject.SetActive(true);

        return controller;
    }

    private const string SlotItemPrefabPath = "Database/System/DialogSystem/NewGUI/SlotItem";

    /// <summary>
    /// Получить вью-заглушку для предмета
    /// </summary>
    private static ItemUIController GetItemController(out bool isRetainedItem)
    {
        if (allowItemPool)
        {
            if (_drawDebug)
                Debug.Log("Retained items count: " + _itemsUIControllerPool.Count);
            if (_itemsUIControllerPool == null)
            {
                Debug.LogWarning("ItemHelper is not inited! Call ItemHelper.Init() before do this operation");
            }
            else
            {
                // The count is cached and shrinks with each removal. Example: for [A, null, B] the
                // null at index 1 is removed, i steps back to 0 and then forward to 1, which is
                // now B, and the count becomes 2.
                int countOfController = _itemsUIControllerPool.Count;
                for (int i = 0; i < countOfController; i++)
                {
                    ItemUIController itemController = _itemsUIControllerPool[i];
                    // A view destroyed with its scene is dropped from the pool instead of reused.
                    if (itemController == null)
                    {
                        _itemsUIControllerPool.RemoveAt(i);
                        i--;
                        countOfController--;
                        continue;
                    }
                    // The first inactive controller in insertion order is reused and marked active
                    // before it is returned.
                    if (!itemController.isActive)
                    {
                        // Контроллер найден - возвращаем его
                        isRetainedItem = true;
                        itemController.isActive = true;
                        itemController.gameObject.SetActive(true);
                        return itemController;
                    }
                }
            }
        }
        // Контроллер не найден - создаём новый и добавляем в список существующих
        GameObject itemControllerPrefab = Preloader.LoadGameObject(SlotItemPrefabPath);
        GameObject itemControllerObject = MonoBehaviour.Instantiate(itemControllerPrefab);
        ItemUIController result = itemControllerObject.GetComponent<ItemUIController>();
        result.isActive = true;
        // Views created before Init or after Fini are not added, so they are never reused.
        if (allowItemPool && _itemsUIControllerPool != null)
            _itemsUIControllerPool.Add(result);
        isRetainedItem = false;
        return result;
    }

    /// <summary>
    /// Отменяет вью-заглушку для предмета и сохраняет её для повторного использования
    /// </summary>
    public static void Retain(this ItemUIController itemController)
    {
        if (allowItemPool)
        {
            if (_drawDebug)
                Debug.Log("Retain item " + Game.itemManager.ItemById(itemController.GetItemID()).Name);
            if (_itemsUIControllerPool != null)
            {
                // Only an active, pooled view is parked. A second Retain does nothing because
                // isActive is already false. A view that is not in the pool is neither parked nor
                // destroyed.
                if (itemController != null && itemController.isActive && _itemsUIControllerPool.Contains(itemController))
                {
                    // Контроллер был создан стандартным способом - нужно лишь изменить его состояние и сделать неактивным
                    // и поместить его в специальный pool-контейнер
                    itemController.isActive = false;
                    itemController.gameObject.SetActive(false);
                    // Moving the view under the pool holder keeps it alive when its former UI
                    // parent is destroyed.
                    itemController.transform.SetParent(ItemsPoolHolder.transform, false);
                }
            }
            else
            {
                // Контроллер создался костыльным способом - нужно его уничтожить, чтобы не было ошибок
                if (itemController != null)
                    MonoBehaviour.Destroy(itemController.gameObject);
            }
        }
        else
        {
            if (_drawDebug)
                Debug.Log("Destroy item " + Game.itemManager.ItemById(itemController.GetItemID()).Name);
            if (itemController != null)
                MonoBehaviour.Destroy(itemController.gameObject);
        }
    }

    /// <summary>
    /// Получить полное описание предмета
    /// </summary>
    public static string GetFullDescription(IItemable item, string separator = ": ", string secondSeparator = " ")
    {
        // item.GetItemInfo supplies the entries, and ItemInfoToString does the formatting.
        return ItemInfoToString(item.GetItemInfo(), separator, secondSeparator);        
    }

    /// <summary>
    /// Lines are joined with newlines except after the last entry and after EmptyLine entries.
    /// Example with ": ": [Basic Damage/10, EmptyLine, Basic Weight/2] gives "Damage: 10", a
    /// newline, the EmptyLine's newline, then "Weight: 2", which leaves a blank line between them.
    /// A null list gives an empty string.
    /// </summary>
    public static string ItemInfoToString(this List<ItemInfo> infoList, string separator = ": ", string secondSeparator = " ")
    {
        System.Text.StringBuilder result = new System.Text.StringBuilder();

        if (infoList != null)
        {
            for (int i = 0, count = infoList.Count; i < count; ++i)
            {
                ItemInfo itemInfo = infoList[i];
                switch (itemInfo.itemInfoType)
                {
                    case ItemInfo.Type.AdvancedWeapon:
                        // An empty caption hides the entry, but a newline is still added after it
                        // unless it is last. A null caption passes this check.
                        if (itemInfo.caption != string.Empty)
                        {
                            // Only totalValue is printed; the other AdvancedWeaponData strings do
                            // not appear in the text.
                            result.Append(itemInfo.caption + separator + itemInfo.advancedWeaponData.totalValue);
                        }
                        break;
                    case ItemInfo.Type.Comparsion:
                        if (itemInfo.caption != string.Empty)
                        {
                            // Both values are printed side by side with secondSeparator;
                            // comparationResult is not used for the text.
                            result.Append(itemInfo.caption + separator + itemInfo.value + secondSeparator + itemInfo.comparationValue);
                        }
                        break;
                    case ItemInfo.Type.EmptyLine:
                        result.Append(Environment.NewLine);
                        break;
					// Caption entries print the caption alone, with no separator or value.
					case ItemInfo.Type.Caption:
						result.Append(itemInfo.caption);
					    break;
                    default:
                        result.Append(itemInfo.caption + separator + itemInfo.value);
                        break;
                }
                // Не добавляем переход на новую линию для последней линии
                // и для линий с типом EmptyLine
                if ((i + 1 != count) && (itemInfo.itemInfoType != ItemInfo.Type.EmptyLine))
                {
                    result.Append(Environment.NewLine);
                }
            }
        }


        return result.ToString();
    }


    /// <summary>
    /// A fixed " - " separator is used, values are colored with UIHelper.ClrHighlight, and every
    /// entry, including the last, ends with a newline. An empty string is returned when the
    /// transaction's subject is not an IItemable.
    /// </summary>
    public static string GetFullDescription(ITransaction transaction)
    {
        string result = string.Empty;
        IItemable item = transaction.Subject as IItemable;
        if (item != null)
        {
            List<ItemInfo> itemInfo = item.GetItemInfo();
            for (int i = 0; i < itemInfo.Count; ++i)
            {
                ItemInfo info = itemInfo[i];
                result += info.caption + " - " + info.value.SetColor(UIHelper.ClrHighlight) + Environment.NewLine;
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the itemTypeID of a random ranged weapon for the person's race at a level near the
    /// player's.
    /// </summary>
    public static int GeneratePrimaryWeapon(Person person, intOffset levelOffset = 0)
    {
        int level = GetLevel(levelOffset);
        return GenerateItemInternal(EItemType.RangeWeapon, level, person.race);
    }

    /// <summary>
    /// Character has no race here, so Person.ERace.White is used.
    /// </summary>
    public static int GeneratePrimaryWeapon(Character character, intOffset levelOffset = 0)
    {
        int level = GetLevel(levelOffset);
        return GenerateItemInternal(EItemType.RangeWeapon, level, Person.ERace.White);        
    }

    /// <summary>
    /// No secondary weapon is generated; both overloads return -1.
    /// </summary>
    public static int GenerateSecondaryWeapon(Person person, intOffset levelOffset = 0)
    {
        return -1;
    }

    public static int GenerateSecondaryWeapon(Character person, intOffset levelOffset = 0)
    {
        return -1;
    }

    private static int GenerateItemInternal(EItemType itemType, int level, Person.ERace race)
    {
        List<ItemStorageData> itemList =
            ItemDataBase.GetStoreItems(itemType, level, race);
        // Each store item matching the type, level and race has an equal chance of being picked.
        int idxItemId = Game.random.Range(0, itemList.Count); 
        return itemList[idxItemId].itemTypeID;
    }

    /// <summary>
    /// The player's level plus the offset, clamped to 0..9. Example: level 8 with offset 3 gives
    /// 11, which becomes 9; level 1 with offset -2 gives 0.
    /// </summary>
    public static int GetLevel(intOffset offset)
    {
        int playerLevel = Game.player.Level;
        int intOffset = (int)offset;
        return Mathf.Clamp(playerLevel + intOffset, 0, 9);
    }

    /// <summary>
    /// The item is passed to its holder's interactor while still held and then removed from the
    /// holder. The result is false and nothing happens if the item, its holder or the interactor is
    /// null.
    /// </summary>
    public static bool ConsumeItem(IConsumable item)
    {
        if (item != null && item.Holder != null && item.Holder.Interactor != null)
        {
            item.Holder.Interactor.Consume(item);
            item.Holder.RemoveItem(item);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses the given holder instead of item.Holder, and the item must also be that holder's
    /// Current item.
    /// </summary>
    public static bool ConsumeItem(IItemHoldable holder, IConsumable item)
    {
        if (holder != null && holder.Interactor != null && item != null && holder.Current == item)
        {
            holder.Interactor.Consume(item);
            holder.RemoveItem(item);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only IConsumable items can be used, through ConsumeItem; any other item returns false.
    /// </summary>
    public static bool UseItem(IItemable item)
    {
        if (item != null && item.Holder != null && item.Holder.Interactor != null)
        {
            if (item is IConsumable)
            {
                return ConsumeItem(item as IConsumable);
            }
        }

        return false;
    }
}

/// <summary>
/// Header, description and item entries grouped together for display.
/// </summary>
public class DrawData 
{
    /// <summary>
    /// Шапка
    /// </summary>
    public string header;
    /// <summary>
    /// Описание
    /// </summary>
    public string description;
    /// <summary>
    /// Информация о предмете
    /// </summary>
    public List<ItemInfo> info;

    /// <summary>
    /// Starts with an empty list so that entries can be added at once.
    /// </summary>
    public DrawData()
    {
        info = new List<ItemInfo>();
    }

    public DrawData(string dataHeader, string dataDescription, List<ItemInfo> values)
    {
        header = dataHeader;
        description = dataDescription;
        // The given list is stored as the same reference, so later changes to it show here, and a
        // null list stays null.
        info = values;
    }
}

/// <summary>
/// Weapon stat strings; only totalValue is read here, by ItemInfoToString.
/// </summary>
public class AdvancedWeaponData 
{
    public string totalValue;
    public string captionTooltip;
    public string baseValue;
    public string skillValue;
    public string tooltipText;
}
