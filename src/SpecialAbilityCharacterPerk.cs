/*
 * Perk that carries character-wide modifiers and adds them onto the character's accumulated perk
 * modifiers.
 */
using System;
using UnityEngine;

[Serializable]
public class SpecialAbilityCharacterPerk : Perk
{
    public CharacterPerkModifiers modifiers;
    public Sprite perkSprite;

    public override Sprite Icon
    {
        get { return perkSprite; }
    }

    public override EPerkType PerkType
    {
        get { return EPerkType.SpecialAbilityCharacterPerk; }
    }

    public override void ApplyPerk(Character character)
    {
        if (isActive)
        {
            // The + operator builds a new object, so the property receives a fresh sum instead of
            // being changed in place.
            character.PerkModifiers += modifiers;
        }
    }
}
