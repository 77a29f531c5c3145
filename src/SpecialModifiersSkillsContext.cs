/*
 * Serializable tuning data for character skills and levels, plus lookups over it. InitSkillsTable
 * and InitLevelsTable fill the experience threshold tables from the grow coefficients. The level
 * and experience lookups read those tables, so the tables must be filled or assigned first. Skill
 * kinds map to attribute groups, groups map to display colors, and skillIntellectMap links
 * intellect to skill slot counts in both directions.
 */
using System;
using UnityEngine;

[Serializable]
public class SpecialModifiersSkillsContext : BaseSpecialModifiersContext
{
   
    [Serializable]
    public class SkillIntellectTuple
    {
        public int slotCount;
        public int intellectRequired;
    }

    [Serializable]
    public class SkillSprite
    {
        [HideInInspector]
        public string name;
        public Sprite skillSprite;
        public Sprite abilitySprite;
        public Sprite abilityBackSprite;
    }

    public int skillGrowCoefficient = 100;
    public int levelGrowCoefficient = 1500; // Второй коэф для уровня персонажа
    public float levelModifirCoefficient = 0.9f;
    public int maxSkillLevel       = 13;
    public int maxCharacterLevel   = 90;

    public int baseAveragedIntellect       = 10;
    public int baseAveragedStrength        = 10;
    public int baseAveragedAgility         = 10;
    public int baseAveragedWillpower       = 10;
    public int maxSkillSlots       = 5;
    
    public int onNewLevelPropertiesCount    = 4;
    public int onDistributePerksCount       = 3;
    public int perkDistributionFrequenzy    = 2;

    [Header("===== Experience costs =====")]
    [Header("Fix point")]
    public float fixExperienceCost = 20f;
    public float fixExperiencePerHPCost = 0.05f;
    [Header("Fire point")]
    public int fireExperienceCost = 50;
    public float fireExperiencePerHPCost = 0.01f;
    [Header("Drive Skill")]
    public float driveSkillExperienceByAction = 5;
    public float driveSkillExperiencePerMeter = 0.001f;
    [Header("Survive Skill")]
    public float surviveSkillExperiencePerDamage = 1;
    [Header("Trade Skill")]
    public float tradeSkillExperiencePerDollar = 0.01f;
    [Header("Heal Skill")]
    public float healSkillExperiencePerHP = 0.1f;
    [Header("Lead Skill")]
    public float leadSkillExperiencePerEffectComplete = 0.1f;
    [Header("Turret Skill")]
    public float turretSkillExperiencePerBulletUse = 10f;
    public float turretSkillExperiencePerReload = 4f;

    [Header("Level Development")]
    public OptFloatParam mercBasePrice = new OptFloatParam()
    {
        baseValue = 200,
        deviation = 0,
        perLevelProgress = 0,
        roundTo = 10
    };

    public Vector2 mercPricePerLevel = new Vector2(80,120);

    [Range(0,1)]
    public float mercNewSkillFromPerk = 0.25f;

    public Sprite defaultSkillBackgroundSprite;
    [Header("SkillSpriteMap")]
    public Color   allySkillSpriteBackColor             = Color.blue;
    public Color   enemySkillSpriteBackColor            = Color.red;
    public Color   activeAbilitySkillSpriteBackColor    = Color.green;
    public Color   reloadAbilitySkillSpriteBackColor    = new Color(127, 127, 127, 127);
    public Color   skillLevelUpColor                    = Color.yellow;
    public Color   abilitySkillSpriteBackColor;
    public Color   defaultGroupColor                    = new Color(.4f, .4f,.4f);

    [Header("Perk storage")]
    public PerkStorage perkStorage;

    [Header("Skill storage")]
    public int[] skillsTable;
    /// <summary>
    /// Experience needed for each character level; InitLevelsTable fills it and leaves levels 0 and
    /// 1 at 0.
    /// </summary>
    public int[] levelsTable;
    /// <summary>
    /// Entries are read in array order and the last match wins, so they should ascend by
    /// intellectRequired and by slotCount.
    /// </summary>
    public SkillIntellectTuple[] skillIntellectMap;

    public Color strengthColor;
    public Color willColor;
    public Color agilityColor;
    public Color intellectColor;

    public Color lvlUpStrengthColor;
    public Color lvlUpWillColor;
    public Color lvlUpAgilityColor;
    public Color lvlUpIntellectColor;

    public Sprite defaultPerkBackgroundSprite;
    public Color defaultPerkBackgroundColor;

    public SkillSprite[] skillSprites;

    public ESkillGroup GetGroupBySkillType(ESkillKind skill)
    {
        // Kinds not listed here fall through to General.
        switch (skill)
        {
            case ESkillKind.Revolver:
            case ESkillKind.Rifle:
            case ESkillKind.Driving:
            case ESkillKind.Bow:
                return ESkillGroup.Agility;
            case ESkillKind.Melee:
            case ESkillKind.Tnt:
            case ESkillKind.Turret:
                return ESkillGroup.Strength;
            case ESkillKind.Fix:
            case ESkillKind.Heal:
            case ESkillKind.Trade:
                return ESkillGroup.Intellect;
            case ESkillKind.Extinguish:
            case ESkillKind.Survive:
            case ESkillKind.Lead:
                return ESkillGroup.WillPower;
        }

        return ESkillGroup.General;
    }

    public Color GetColorBySkillGroup(ICommonSkill skill)
    {
        return GetColorBySkillGroup(skill.SkillGroup);
    }


    public Color GetColorBySkillType(ESkillKind skill)
    {
        var skillGroup = GetGroupBySkillType(skill);
        return GetColorBySkillGroup(skillGroup);
    }
    
    /// <summary>
    /// When highlighted is true, the level-up variant of the group color is returned; any other
    /// group gives defaultGroupColor.
    /// </summary>
    public Color GetColorBySkillGroup(ESkillGroup skillGroup, bool highlighted = false)
    {
        switch (skillGroup)
        {
            case ESkillGroup.Strength:
                return highlighted ? lvlUpStrengthColor : strengthColor;
            case ESkillGroup.WillPower:
                return highlighted ? lvlUpWillColor : willColor;
            case ESkillGroup.Agility:
                return highlighted ? lvlUpAgilityColor : agilityColor;
            case ESkillGroup.Intellect:
                return highlighted ? lvlUpIntellectColor : intellectColor;
        }

        return defaultGroupColor;
    }

    public SkillSprite GetSkillSpriteByType(ESkillKind type)
    {
        // Indexed by the ESkillKind value, so skillSprites must hold one entry per kind in enum
        // order.
        return skillSprites[(int) type];
    }

    public void InitSkillsTable()
    {
        skillsTable = new int[maxSkillLevel];

        var save = 0;
        skillsTable[0] = 0;
        // Each step adds the grow coefficient plus i-1 times it, which gives coefficient times
        // i(i+1)/2. With 100 the table starts 0, 100, 300, 600, 1000.
        for (int i = 1; i < maxSkillLevel; i++)
        {
            var prevVal = skillsTable[i - 1];
            var value = prevVal + save + skillGrowCoefficient;
            skillsTable[i] = value;
            save = i * skillGrowCoefficient;
        }
    }

    public void InitLevelsTable()
    {
        levelsTable = new int[maxCharacterLevel];

        var save = 0;
        // Levels 0 and 1 stay 0. With 1500 and 0.9, level 2 is 1500*0.9 = 1350, and level 3 is
        // (1350+1500+1500)*0.9 = 3915. Level 4 is (3915+3000+1500)*0.9, truncated to 7573.
        for (int i = 2; i < maxCharacterLevel; i++)
        {
            var prevVal = levelsTable[i - 1];
            var value = (prevVal + save + levelGrowCoefficient)* levelModifirCoefficient;

            levelsTable[i] = (int)value;
            save = (i-1) * levelGrowCoefficient;
        }
    }

    //
    // Опыт навыка с уровня
    //
    public int GetSkillExperienceBySkillLevel(int skillLevel)
    {
        // Levels outside the table give -1.
        if (skillLevel >= 0 && skillLevel < skillsTable.Length)
        {
            return skillsTable[skillLevel];
        }

        return -1;
    }

    //
    // Опыт персонажа с уровня
    //
    public int GetExperienceByCharacterLevel(int characterLevel)
    {
        if (characterLevel >= 0 && characterLevel < levelsTable.Length)
        {
            return levelsTable[characterLevel];
        }

        // Levels past the cap give the last threshold, and negative levels give -1.
        if (characterLevel >= levelsTable.Length)
        {
            return levelsTable[levelsTable.Length - 1];
        }

        return -1;
    }

    public int GetSkillLevelByExperience(float skillExperience, out int tableValue)
    {
        // Scans from the top and returns the highest level whose threshold is at most the
        // experience, with that threshold in tableValue. Against 0, 100, 300, 600, 1000, an
        // experience of 650 gives level 3 and 600. If nothing matches, the result is level 0 and
        // 0.
        for (var level = skillsTable.Length - 1; level >= 0; level--)
        {
            if (skillsTable[level] <= skillExperience)
            {
                tableValue = skillsTable[level];
                return level;
            }
        }

        tableValue = 0;
        return 0;
    }

    public int GetSkillSlotsByIntellect(int intellect)
    {
        if (skillIntellectMap.Length > 0)
        {
            int slots = skillIntellectMap[0].slotCount;

            // Only the first maxSkillSlots entries are checked. With entries (1 slot, 0), (2, 12)
            // and (3, 16), intellect 14 gives 2 slots; if none qualifies, the first entry's
            // slotCount is returned.
            for (int i = 0, max = Mathf.Min(skillIntellectMap.Length, maxSkillSlots); i < max; ++i)
            {
                if (skillIntellectMap[i].intellectRequired <= intellect)
                {
                    slots = skillIntellectMap[i].slotCount;
                }
            }

            return slots;
        }
        
        // An empty map falls back to maxSkillSlots.
        return maxSkillSlots;
    }

    public int GetIntellectBySkillSlots(int skillSlots)
    {
        if (skillIntellectMap.Length > 0)
        {
            int intellect = skillIntellectMap[0].intellectRequired;

            // The reverse lookup covers the whole map, without the maxSkillSlots limit; with the
            // entries above, 2 slots gives intellect 12.
            for (int i = 0, max = skillIntellectMap.Length; i < max; ++i)
            {
                if (skillIntellectMap[i].slotCount <= skillSlots)
                {
                    intellect = skillIntellectMap[i].intellectRequired;
                }
            }

            return intellect;
        }
        
        // An empty map falls back to baseAveragedIntellect.
        return baseAveragedIntellect;
    }

    public int GetCharacterLevelByExperience(float characterExperience)
    {
        // After InitLevelsTable, levels 0 and 1 both have threshold 0, so zero experience gives
        // level 1. Level 0 comes back only when no threshold matches.
        for (var level = levelsTable.Length - 1; level >= 0; level--)
        {
            if (levelsTable[level] <= characterExperience)
            {
                return level;
            }
        }

        return 0;
    }
}
