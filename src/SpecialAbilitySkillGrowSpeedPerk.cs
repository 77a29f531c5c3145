/*
 * Perk that raises the growth speed multiplier of one skill on the character.
 */
using System;
using UnityEngine;


[Serializable]
public class SpecialAbilitySkillGrowSpeedPerk : Perk
{
    public CharacterSkillGrowSpeedModifier skillGrowSpeedModifier;
    public Sprite perkSprite;

    public override Sprite Icon
    {
        get { return perkSprite; }
    }

    public override EPerkType PerkType
    {
        get { return EPerkType.SkillGrowSpeedPerk; }
    }

    public override void ApplyPerk(Character character)
    {
        if (isActive)
        {
            // The character's list is indexed by the skill kind's numeric value minus one; an
            // amplifier of 0.5 on a neutral slot of 1 makes it 1.5.
            character.SkillGrowSpeedModifiers[(int)skillGrowSpeedModifier.affectSkill - 1].speedGrowAmplifier +=
                skillGrowSpeedModifier.speedGrowAmplifier;
        }
    }
}
