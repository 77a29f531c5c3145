/*
 * Base model for every item. Static data comes from an ItemContext through InitItem, then the
 * per-instance id, parent, quality, count and price modifier come from save data through
 * ApplyModifiers, in that order. CanPush and Push merge stacks by absorbing a whole item and
 * removing it from Game.itemManager. Pop splits a stack by building and registering a new item of
 * the same type. IsInContainer treats a ParentId of -1 as outside any container.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for item
/// </summary>
public abstract class Item<TContext, TModel> : TypedModel<TContext, TModel>, ITradeable, IItemable, IStackable
where TContext : BaseContext
where TModel : Item<TContext, TModel>
{
    protected int _count;
    protected int _maxCount;
    
    protected float _baseMass;
    protected float _basePrice;

    private bool drawDebug;

    private IItemHoldable _holder;

    /// <summary>
    /// Count starts at 1 and the ids at -1 until context and save data are applied.
    /// </summary>
    protected Item()
    {
        _count = 1;

        BaseTypeID = -1;

        Id = -1;
        ParentId = -1;
    }

    public abstract EItemType Type { get; }

    public int BaseTypeID { get; protected set; }
    public virtual string QualityPrefix
    {
        get { return string.Empty; }
    }
    public EItemQualityType Quality { get; protected set; }
    public string Description { get; protected set; }

    public virtual float Mass
    {
        get
        {
            return _baseMass;
        }
    }

    public IItemHoldable Holder
    {
        get { return _holder; }
        set {
            if (drawDebug)
            {
                string name = "NULL";
                if (value != null)
                {
                    name = value.ToString();
                }
                Debug.Log("Set holder " + name.SetColor(UIHelper.clrDarkRed) + " for " + Name.SetColor(UIHelper.clrDarkRed));
            }
            _holder = value;
        }
    }

    public virtual Sprite Icon { get; protected set; }

    protected void InitItem(ItemContext context)
    {
        BaseTypeID = context.itemUID;
        _baseMass = context.mass;
        Icon = context.icon;
        Name = context.name;
        Description = context.description;
        // Resets the price modifier to 1, so ApplyModifiers must come afterwards to restore a
        // saved one.
        BasePriceModifier = 1;
        _basePrice = context.basePrice;
        _maxCount = context.maxCount;
    }

    public virtual void ApplyModifiers(ItemSaveData saveData)
    {
        Id = saveData.id;
        Quality = saveData.quality;
        ParentId = saveData.parentId;

        // Depends on _maxCount from InitItem: with maxCount 99, a saved count of 150 becomes 99
        // and a count of 0 becomes 1.
        _count = Mathf.Clamp(saveData.count, 1, _maxCount);
        BasePriceModifier = saveData.basePriceModifier;
    }

    public virtual void SetId(int id)
    {
        Id = id;
    }

    public virtual void SetParentId(int id)
    {
        ParentId = id;
    }

    public List<ItemInfo> GetItemInfo()
    {
        return GetItemInfoInternal();
    }

    protected virtual List<ItemInfo> GetItemInfoInternal()
    {
        return new List<ItemInfo>();
    }

    public virtual bool IsInContainer
    {
        get { return !(ParentId == -1); }
    }

    public virtual float BasePriceModifier { get; protected set; }

    /// <summary>
    /// For example, base price 100 with modifier 0.8 gives 80.
    /// </summary>
    public float BasePrice
    {
        get { return _basePrice * BasePriceModifier; }
    }

    public virtual EDiscountMask DiscountMask
    {
        get { return EDiscountMask.TraderSkill; }
    }

    public virtual bool IsStackable
    {
        get { return _maxCount > 1; }
    }

    public virtual int Count
    {
        get { return _count; }
    }

    public virtual int MaxCount
    {
        get { return _maxCount; }
    }

    /// <summary>
    /// Самым банальным образом проверяем "можно ли добавить item в ЭТО"
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public bool CanPush(IItemable item)
    {
        // The combined count must stay strictly below _maxCount: with maxCount 99, 50 plus 48
        // merges, while 50 plus 49 is refused.
        return IsStackable &&
               item.BaseTypeID == BaseTypeID &&
               _count + item.Count < _maxCount &&
               item.Quality == Quality;
    }

    public virtual bool Push(IItemable item)
    {
        if (CanPush(item))
        {
            // The modifier is a plain average, not weighted by count: 1.0 and 0.5 give 0.75
            // whatever the stack sizes.
            BasePriceModifier = (BasePriceModifier + item.BasePriceModifier) / 2;
            _count += item.Count;
            Game.itemManager.Remove(item);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Создаем "новый айтем" (то есть айтем с последним ID в базе) с "отделлившимся стеком"
    /// </summary>
    public IItemable Pop(int popCount = 1)
    {
        // At least one unit must remain: from 5, popping 4 succeeds and leaves 1, while popping 5
        // returns null.
        if (IsStackable && _count > 1 && _count - popCount >= 1)
        {
            var itemSaveData = new ItemSaveData
            {
                id = -1,
                itemTypeUID = BaseTypeID,
                type = Type,
                quality = Quality,
                count = popCount,
                basePriceModifier = BasePriceModifier
            };
            // The new item takes this item's parent but is not added to any container list; the
            // count is lowered only when creation succeeds.
            var newItem = ItemManager.CreateItem(itemSaveData);
            if (newItem != null)
            {
                newItem.SetParentId(ParentId);
                Game.itemManager.RegisterItem(newItem);
                _count -= popCount;
                return newItem;
            }
        }
        return null;
    }

    public override string ToString()
    {
        return Name + "  Type: " + Type + "  UID: " + BaseTypeID + "  Quality: " + Quality;
    }

    /// <summary>
    /// These explicit members route the interfaces' Id, ParentId and Name to the inherited
    /// properties.
    /// </summary>
    int IItemable.Id
    {
        get { return Id; }
    }

    int IItemable.ParentId
    {
        get { return ParentId; }
    }

    string ITradeable.Name
    {
        get { return Name; }
    }
}
