/*
 * Serializable perk that adds fixed strength, willpower, agility and intellect amounts to a
 * character's perk attribute totals, using its own sprite as the icon.
 */
using System;
using UnityEngine;


[Serializable]
public class AttributeIncreasePerk : Perk
{
    public int strength;
    public int willPower;
    public int agility;
    public int intellect;
    public Sprite perkSprite;
   
    public override EPerkType PerkType
    {
        get { return EPerkType.AttributeIncreasePerk; }
    }

    public override Sprite Icon
    {
        get { return perkSprite; }
    }

    /// <summary>
    /// An inactive perk changes nothing; the values add onto the existing totals, so applying the
    /// perk twice doubles its effect.
    /// </summary>
    public override void ApplyPerk(Character character)
    {
        if (isActive)
        {
            character.PerkStrength += strength;
            character.PerkWillPower += willPower;
            character.PerkAgility += agility;
            character.PerkIntellect += intellect;
        }
    }
}
