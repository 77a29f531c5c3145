/*
 * Abstract serializable base for every perk kind; it stores the active flag, name and description,
 * and leaves the type, icon and application to subclasses.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class Perk : IPerk
{
    /// <summary>
    /// New perks start active, and PerkStorage skips any perk whose flag is off.
    /// </summary>
    public bool isActive = true;

    public string name;
    [Multiline]
    public string description;

    public abstract EPerkType PerkType { get; }

    public string Name { get { return name; } }
    public bool IsActive { get { return isActive; } }
    public string Description { get { return description; } }

    //IPerk
    public abstract Sprite Icon { get; }
    public abstract void ApplyPerk(Character character);

    public override string ToString()
    {
        return name;
    }
}
