/*
 * Serializable upgrade data: each UpgradeDescription holds display text per upgrade level, and
 * CarriageStorageContext maps an ECarriageUpgrade value to one of those entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[Serializable]
public class UpgradeDescription
{
    public string name;
    public Sprite icon;
    [Multiline]
    public string description;
    public List<string> levelUpgradeDescription;

    /// <summary>
    /// Returns an empty string for any level at or past the end of the list; with three entries,
    /// level 3 gives "".
    /// </summary>
    public string GetDescriptionByLevel(int level)
    {
        if (level < levelUpgradeDescription.Count)
        {
            return levelUpgradeDescription[level];
        }
        return string.Empty;
    }
}

[Serializable]
public class CarriageStorageContext
{
    public UpgradeDescription[] upgradeDescriptions = new UpgradeDescription[0];
    public Color upgradeCurrentColor;
    public Color upgradeModifierColor;

    /// <summary>
    /// The array index is MathHelper.BitIndexOf of the enum's integer value, so the array order
    /// must follow that mapping; an index past the end returns null.
    /// </summary>
    public UpgradeDescription GetUpgradeInfo(ECarriageUpgrade type)
    {
        int val = (int)type;
        int index = MathHelper.BitIndexOf(val);
        if (index < upgradeDescriptions.Length)
        {
            return upgradeDescriptions[index];
        }
        return null;
    }
}
