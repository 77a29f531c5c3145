/*
 * Serializable weapon tuning: item selector lists for store and NPC weapons, per-quality
 * modifiers, UI colors and tooltip values. GetQualityModifier finds the entry for a quality, or
 * falls back to a default whose modifiers are all 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class WeaponQualityModifiers
{
    public EItemQualityType qualityType;
    public string           prefix;
    public float            damageModifier          = 1;
    public float            dispersionModifier      = 1;
    public float            rangeModifier           = 1;
    public float            criticalChanceModifier  = 1;
    public float            priceModifier           = 1;
}

[Serializable]
public class SpecialModifiersWeaponContext : BaseSpecialModifiersContext
{
    public List<ItemSelector> storePrimaryWeapons;
    public List<ItemSelector> storeSecondaryWeapons;
    public List<ItemSelector> npcPrimaryWeapons;
    public List<ItemSelector> npcSecondaryWeapons;

    /// <summary>
    /// Sized to one slot per EItemQualityType value; lookup goes by each entry's qualityType, not
    /// by its position.
    /// </summary>
    public WeaponQualityModifiers[] weaponQualityModifierses = new WeaponQualityModifiers[Enum.GetValues(typeof(EItemQualityType)).Length];

    [Header("Special colors")]
    public Color caprionColor;
    public Color totalValueColor;
    public Color baseValueColor;
    public Color skillPositiveColor;
    public Color skillNegativeColor;
    public Color comparationPositiveColor;
    public Color comparationNegativeColor;

    public bool enableReloadCommandButton = false;

    /// <summary>
    /// Fallback with every modifier at 1 and no prefix. The same instance is returned for every
    /// unmatched quality, so a change to it reaches all those callers.
    /// </summary>
    private readonly WeaponQualityModifiers _default = new WeaponQualityModifiers();
    
	[Header("Tooltip values")]
	public float characterColldierDefaultRadius = 0.4f;
	public float distanceToCheckHitChance = 25;
	public float weaponAccuracyTreshholdAngle = 30;
	public float weaponAccuracyMaxAngle = 7;

    public WeaponQualityModifiers GetQualityModifier(EItemQualityType quality)
    {
        // Linear scan; when several entries share a qualityType, the first one wins.
        for (int i = 0, max = weaponQualityModifierses.Length; i < max; ++i)
        {
            if (weaponQualityModifierses[i].qualityType == quality)
            {
                return weaponQualityModifierses[i];
            }
        }

        return _default;
    }
}
