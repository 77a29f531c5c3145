/*
 * Keeps the perk catalogue in one list per perk kind and answers which perks a given character
 * could take right now. Each public getter passes its list to GetActivePerksInternal, which keeps
 * the entries that CanAcceptPerk approves and returns them as a fresh List<IPerk>. CanAcceptPerk
 * reads the character's skills, weapons, health and morale, so the results depend on that state at
 * the time of the call.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PerkStorage
{
    public List<AttributeIncreasePerk> attributePerks;
    public List<ExperiencePerk> experiencePerks;
    public List<SkillGrowPerk> skillPerks;
    public List<SpecialAbilityCharacterPerk> specialAbilityCharacterPerks;
    public List<SpecialAbilityWeaponPerk> specialAbilityWeaponPerks;
    public List<SpecialAbilitySkillGrowSpeedPerk> specialAbilitySkillSpeedPerks;
    public List<OtherPerk> otherPerks;

    /// <summary>
    /// All lists start empty rather than null, so the getters can iterate before any data is filled
    /// in.
    /// </summary>
    public PerkStorage()
    {
        attributePerks = new List<AttributeIncreasePerk>();
        experiencePerks = new List<ExperiencePerk>();
        skillPerks = new List<SkillGrowPerk>();
        specialAbilityCharacterPerks = new List<SpecialAbilityCharacterPerk>();
        specialAbilityWeaponPerks = new List<SpecialAbilityWeaponPerk>();
        specialAbilitySkillSpeedPerks = new List<SpecialAbilitySkillGrowSpeedPerk>();
        otherPerks = new List<OtherPerk>();
    }

    public List<IPerk> GetActiveAttributeIncreasePerks(Character character)
    {
        return GetActivePerksInternal(attributePerks, character);
    }

    public List<IPerk> GetActiveExperiencePerks(Character character)
    {
        return GetActivePerksInternal(experiencePerks, character);
    }

    public List<IPerk> GetActiveSkillPerks(Character character)
    {
        return GetActivePerksInternal(skillPerks, character);
    }

    public List<IPerk> GetActiveSpecialAbilityCharacterPerks(Character character)
    {
        return GetActivePerksInternal(specialAbilityCharacterPerks, character);
    }

    public List<IPerk> GetActiveSpecialAbilityWeaponPerks(Character character)
    {
        return GetActivePerksInternal(specialAbilityWeaponPerks, character);
    }

    public List<IPerk> GetActiveSpecialAbilitySkillGrowSpeedPerks(Character character)
    {
        return GetActivePerksInternal(specialAbilitySkillSpeedPerks, character);
    }

    public List<IPerk> GetActiveOtherPerks(Character character)
    {
        return GetActivePerksInternal(otherPerks, character);
    }

    /// <summary>
    /// Builds a new list on each call, in storage order; a null entry is skipped, and a null
    /// storage list would throw.
    /// </summary>
    private static List<IPerk> GetActivePerksInternal<T>(List<T> storage, Character character) where T : Perk
    {
        var activePerks = new List<IPerk>();
        foreach (var perk in storage)
        {
            if (CanAcceptPerk(character, perk))
            {
                activePerks.Add(perk);
            }
        }

        return activePerks;
    }

    /// <summary>
    /// Checks are made per kind; the casts below assume that PerkType matches the concrete class,
    /// and otherwise an InvalidCastException is thrown.
    /// </summary>
    public static bool CanAcceptPerk(Character character, IPerk perk)
    {
        if (perk == null || !perk.IsActive)
        {
            return false;
        }

        switch (perk.PerkType)
        {
            case EPerkType.AttributeIncreasePerk:
                return true;

            // Accepted only for a skill that is already learned and not yet at its cap; for
            // example, level 3 of max 5 passes, while level 0 or 5 fails.
            case EPerkType.SkillGrowPerk:
            {
                var skillGrowPerk = (SkillGrowPerk)perk;
                var skill = character.GetSkill(skillGrowPerk.growSkill);
                if (skill.SkillLevel == 0)
                {
                    return false;
                }
                return skill.SkillLevel < skill.MaxSkillLevel;
            }
            case EPerkType.SpecialAbilityCharacterPerk:
                return true;
            // Passes when the perk's weapon type matches a weapon the character carries; a melee
            // perk fails without a melee weapon even if a ranged one is equipped.
            case EPerkType.SpecialAbilityWeaponPerk:
            {
                var specialAbilityPerk = (SpecialAbilityWeaponPerk)perk;
                return (specialAbilityPerk.modifiers.modifierType == EWeaponPerkModifierType.MeleeWeaponPerkModifier 
                    && character.MeleeWeapon != null)
                    || (specialAbilityPerk.modifiers.modifierType == EWeaponPerkModifierType.RangeWeaponPerkModifier 
                    && character.RangedWeapon != null);
            }
            // Unlike a skill growth perk, this one still passes when the skill is maxed.
            case EPerkType.SkillGrowSpeedPerk:
            {
                // Pass only if skill level is not 0
                var skillSpecialPerk = (SpecialAbilitySkillGrowSpeedPerk)perk;
                var skill = character.GetSkill(skillSpecialPerk.skillGrowSpeedModifier.affectSkill);
                return skill.SkillLevel > 0;
            }
            case EPerkType.ExperiencePerk:
                return true;
            case EPerkType.OtherPerks:
                var otherPerk = perk as OtherPerk;
                if (otherPerk != null)
                {
                    // A heal perk is judged on health alone and returns here, so its morale flag
                    // is never consulted; a perk with neither flag is refused.
                    if (otherPerk.healRestore)
                    {
                        return character.Hp < character.BaseHp;
                    }

                    if (otherPerk.moraleRestore)
                    {
                        return character.Morale < character.BaseMorale;
                    }
                }
                return false;
            // Unknown perk kinds are refused.
            default:
                return false;
        }
    }
}
