/*
 * Perk that grants free experience equal to a fraction of the amount tied to the character's
 * current level; it has no icon.
 */
using System;
using UnityEngine;

[Serializable]
public class ExperiencePerk : Perk
{
    [Range(0f, 1f)]
    public float experienceValuePercent;
    
    public override Sprite Icon
    {
        get { return null; }
    }

    public override EPerkType PerkType
    {
        get { return EPerkType.ExperiencePerk; }
    }

    public override void ApplyPerk(Character character)
    {
        if (isActive)
        {
            // For example, 1000 for the level times 0.25 gives 250 experience.
            var experienceToGain = SpecialModifiersSkills.Context.GetExperienceByCharacterLevel(character.Level) * experienceValuePercent;
            character.GainFreeExperience(experienceToGain);
        }
    }
}
