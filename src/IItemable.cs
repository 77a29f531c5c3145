/*
 * Tradeable, stackable item with an id and a parent id set through SetId and SetParentId, a base
 * type id, type, quality, mass, a settable holder and info lines.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public interface IItemable : ITradeable, IStackable
{
    int Id
    {
        get;
    }

    void SetId(int id);
    int ParentId
    {
        get;
    }
    void SetParentId(int parentId);
    int BaseTypeID
    {
        get;
    }

    string Description
    {
        get;
    }
    string QualityPrefix
    {
        get;
    }
    EItemType Type
    {
        get;
    }
    EItemQualityType Quality
    {
        get;
    }
    float Mass
    {
        get;
    }
    IItemHoldable Holder
    {
        get; set;
    }

    List<ItemInfo> GetItemInfo();

    bool IsInContainer
    {
        get;
    }

    /// <summary>
    /// Two teardown calls: one for the view controller only, one for the whole item.
    /// </summary>
    void DestroyViewController();
    void Destroy();
}
