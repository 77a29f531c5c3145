/*
 * Serializable snapshot of a character's progression and equipment. It holds attributes, HP and
 * kit ratios, weapons, belt, inventory, store, experience, level, perks and skills. It can be
 * built in four ways: empty, from a live Character, from a CharacterContext template for a fresh
 * character, or as a copy of another snapshot. GetBaseHP turns the stored strength plus attribute
 * perk bonuses into base HP using a global coefficient.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class CharacterModifiersContext : BaseModifiersContext
{
    public int strength;
    public int willpower;
    public int agility;
    public int intellect;
    /// <summary>
    /// Range limits only the inspector slider for these ratio fields; code can assign any value.
    /// </summary>
    [Range(0, 1)]
    public float hpModifier = 1f;
    [Range(0, 1)]
    public float medKitModifier = 1f;
    [Range(0, 1)]
    public float repKitModifier = 1f;
    public float evasionAmplifier;

    public bool isAIControlled = true;

    public ItemSaveData primaryWeaponSaveData;
    public ItemSaveData secondaryWeaponSaveData;
    public StoreData storeData;
    public ContainerSaveData beltSaveData;
    public ContainerSaveData inventorySaveData;

    /// <summary>
    /// HideInInspector only hides these fields in the inspector; as public fields they are still
    /// serialized.
    /// </summary>
    [HideInInspector]
    public float[] accumulatedExperience;
    [HideInInspector]
    public float[] prevAccumulatedExperience;
    public float totalExperience;
    public int level;
    [HideInInspector]
    public int gainLevel;
    [HideInInspector]
    public int perkSeed;


    public ESkillKind primarySkillKind;
    public ESkillKind mainAbilityKind;

    public CharacterSkillContext skillContext;

    public List<ValuePair>      attributePerkList;
    public List<ValuePair>      specialCharacterPerkList;
    public List<ValuePair>      specialWeaponPerkList;
    public List<ValuePair>      skillGrowSpeedPerkList;

    /// <summary>
    /// Allocates skills, weapons, containers and store. The perk lists and experience arrays stay
    /// null, so GetBaseHP needs attributePerkList to be assigned first.
    /// </summary>
    public CharacterModifiersContext()
    {
        skillContext = new CharacterSkillContext();
        primaryWeaponSaveData = new ItemSaveData();
        secondaryWeaponSaveData = new ItemSaveData();
        beltSaveData = new ContainerSaveData();
        inventorySaveData = new ContainerSaveData();
        storeData = new StoreData();
    }

    /// <summary>
    /// HP and kit values are stored as ratios of current to base values. The attributes come from
    /// the character's Origin values. Each perk list is copied into a new list.
    /// </summary>
    public CharacterModifiersContext(Character character)
    {
        hpModifier = character.RelativeHp;
        medKitModifier = character.MedkitHp / character.MedkitBaseHp;
        repKitModifier = character.RepairKitHp / character.RepairKitBaseHp;

        isAIControlled = character.IsAIControlled;
        intellect = character.OriginIntellect;
        strength = character.OriginStrength;
        agility = character.OriginAgility;
        willpower = character.OriginWillpower;
        evasionAmplifier = character.EvasionAmplifier;

        primaryWeaponSaveData = character.RangedWeapon != null ? new ItemSaveData(character.RangedWeapon) : new ItemSaveData();
        secondaryWeaponSaveData = character.MeleeWeapon != null ? new ItemSaveData(character.MeleeWeapon) : new ItemSaveData();
        beltSaveData = new ContainerSaveData(character.Belt);
        inventorySaveData = new ContainerSaveData(character.Inventory);
        storeData = new StoreData(character.Store);

        attributePerkList           = new List<ValuePair>(character.attributePerkList);
        specialCharacterPerkList    = new List<ValuePair>(character.specialCharacterPerkList);
        specialWeaponPerkList       = new List<ValuePair>(character.specialWeaponPerkList);
        skillGrowSpeedPerkList      = new List<ValuePair>(character.skillGrowSpeedPerkList);

        accumulatedExperience = character.GetAccumulatedExperience();
        prevAccumulatedExperience = character.GetPrevAccumulatedExperience();
        totalExperience = character.Exp;

        level = character.Level;
        gainLevel = character.GainLevel;
        perkSeed = character.PerkSeed;

        skillContext = new CharacterSkillContext(character);
        primarySkillKind = character.PrimarySkillKind;

        mainAbilityKind = character.AbilitySkillKind;
        isAIControlled = character.IsAIControlled;
    }

    /// <summary>
    /// Template for a new character: full HP and kits, level 1, empty perk lists and containers.
    /// Experience arrays stay null and totalExperience and perkSeed stay 0. Only weapons, skills,
    /// attributes and evasion come from the context.
    /// </summary>
    public CharacterModifiersContext(CharacterContext characterContext)
    {
        hpModifier = 1f;
        medKitModifier = 1f;
        repKitModifier = 1f;
        level = 1;
        gainLevel = 1;
        skillContext = new CharacterSkillContext(characterContext.skillContext);
        isAIControlled = characterContext.isAIControlled;
        
        primaryWeaponSaveData = new ItemSaveData(characterContext.rangeWeaponItem);
        secondaryWeaponSaveData = new ItemSaveData(characterContext.meleeWeaponItem);
        
        beltSaveData = new ContainerSaveData();
        inventorySaveData = new ContainerSaveData();
        storeData = new StoreData();

        attributePerkList           = new List<ValuePair>();
        specialCharacterPerkList    = new List<ValuePair>();
        specialWeaponPerkList       = new List<ValuePair>();
        skillGrowSpeedPerkList      = new List<ValuePair>();

        isAIControlled = characterContext.isAIControlled;
        intellect = characterContext.intellect;
        strength = characterContext.strength;
        agility = characterContext.agility;
        willpower = characterContext.will;
        evasionAmplifier = characterContext.evasionAmplifier;
    }

    /// <summary>
    /// Weapons, containers, store, skills and perk lists get new objects.
    /// </summary>
    public CharacterModifiersContext(CharacterModifiersContext reference)
    {
        hpModifier = reference.hpModifier;
        medKitModifier	= reference.medKitModifier;
        repKitModifier  = reference.repKitModifier;
        isAIControlled  = reference.isAIControlled;
        intellect = reference.intellect;
        strength = reference.strength;
        agility = reference.agility;
        willpower = reference.willpower;
        evasionAmplifier = reference.evasionAmplifier;

        primaryWeaponSaveData = new ItemSaveData(reference.primaryWeaponSaveData);
        secondaryWeaponSaveData = new ItemSaveData(reference.secondaryWeaponSaveData);
        beltSaveData = new ContainerSaveData(reference.beltSaveData);
        inventorySaveData = new ContainerSaveData(reference.inventorySaveData);
        storeData = new StoreData(reference.storeData);


        attributePerkList = new List<ValuePair>(reference.attributePerkList);
        specialCharacterPerkList = new List<ValuePair>(reference.specialCharacterPerkList);
        specialWeaponPerkList = new List<ValuePair>(reference.specialWeaponPerkList);
        skillGrowSpeedPerkList = new List<ValuePair>(reference.skillGrowSpeedPerkList);

        // These arrays are assigned by reference. The copy and the reference share the same array
        // instances, so writing an element through one is visible through the other.
        accumulatedExperience = reference.accumulatedExperience;
        prevAccumulatedExperience = reference.prevAccumulatedExperience;

        level = reference.level;
        gainLevel = reference.gainLevel;
        perkSeed = reference.perkSeed;
        totalExperience = reference.totalExperience;

        skillContext = new CharacterSkillContext(reference.skillContext);
        
        primarySkillKind = reference.primarySkillKind;
        mainAbilityKind = reference.mainAbilityKind;
        isAIControlled = reference.isAIControlled;
    }

    /// <summary>
    /// Sums strength * value over each attribute perk entry, adds the base strength, and scales by
    /// the global hpCoefficient. For example, strength 10 plus one entry with perk strength 2 and
    /// value 3 gives 16; with a coefficient of 5 that is 80.
    /// </summary>
    public float GetBaseHP()
    {
        float hp = 0;

        int perkStrengthIncrease = 0;
        for (int i = 0; i < attributePerkList.Count; ++i)
        {
            ValuePair vp = attributePerkList[i];
            // vp.index must be a valid index into the global attribute perk storage.
            AttributeIncreasePerk perk = SpecialModifiersSkills.Context.perkStorage.attributePerks[vp.index];
            perkStrengthIncrease += perk.strength * vp.value;
        }

        hp = (strength + perkStrengthIncrease) * SpecialModifiersCharacter.Context.hpCoefficient;
        return hp;
    }
}
