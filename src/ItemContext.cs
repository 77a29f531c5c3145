using System;
using UnityEngine;

[Serializable]
public class ItemContext : BaseContext
{
    [Header("Item data")]
    public string name;
    [Multiline]
    public string description;
    [HideInInspector]
    public int itemUID;

    public Sprite icon;
    public float mass;
    public float basePrice;
    /// <summary>
    /// A maxCount of 99 is the default stack limit. The copy constructor copies this field.
    /// </summary>
    public int maxCount = 99;
    public ItemContext() { }

    public ItemContext(ItemContext other)
    {
        name = other.name;
        itemUID = other.itemUID;
        description = other.description;
        icon = other.icon;
        mass = other.mass;
        basePrice = other.basePrice;
        maxCount = other.maxCount;
    }
}
