/*
 * Perk that restores a character's health to its base value, its morale, or both, depending on two
 * flags.
 */
using System;
using UnityEngine;


[Serializable]
public class OtherPerk : Perk
{
    public bool healRestore;
    public bool moraleRestore;
    public Sprite perkSprite;

    public override Sprite Icon
    {
        get { return perkSprite; }
    }

    public override EPerkType PerkType
    {
        get { return EPerkType.OtherPerks; }
    }

    /// <summary>
    /// Each flag is checked on its own, so one call can restore both health and morale.
    /// </summary>
    public override void ApplyPerk(Character character)
    {
        if (healRestore)
        {
            character.AcceptFix(character.BaseHp, null);
        }

        if (moraleRestore)
        {
            character.ResetMorale();
        }
    }
}
