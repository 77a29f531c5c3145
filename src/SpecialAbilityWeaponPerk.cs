/*
 * Perk that adds its weapon bonuses to the character's melee and ranged accumulators.
 */
using System;
using UnityEngine;


[Serializable]
public class SpecialAbilityWeaponPerk : Perk
{
    public CharacterWeaponPerkModifiers modifiers;
    public Sprite perkSprite;

    public override Sprite Icon
    {
        get { return perkSprite; }
    }

    public override EPerkType PerkType
    {
        get { return EPerkType.SpecialAbilityWeaponPerk; }
    }

    public override void ApplyPerk(Character character)
    {
        if (isActive)
        {
            // Both additions are attempted, but the + operator leaves an accumulator unchanged
            // when its type differs from the perk's, so only the matching one grows.
            character.MeleeWeaponPerksModifiers += modifiers;
            character.RangeWeaponPerksModifiers += modifiers;
        }
    }
}
