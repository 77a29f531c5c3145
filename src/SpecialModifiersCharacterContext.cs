/*
 * Holds character tuning values: coefficients, distances, offsets, colors, prefabs and resource
 * strings, all edited in the inspector as fields of one serializable object. Almost all of it is
 * plain data. The one derived member is nodeSearchPropertiesBySkill, which Init builds from
 * skillsTacticalPointsPriorities through TacticalPointHelper and Fini sets back to null. Readers
 * of that array therefore need Init to have run, and must not use it after Fini. Changing the
 * priorities array after Init has no effect until Init is called again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SpecialModifiersCharacterContext : BaseSpecialModifiersContext
{
    [Header("Character phrases")]
    public List<string> evasionPhrases;

    public Sprite defaultCharacterIcon;

    /// <summary>
    /// Range here and on the later fields only limits the inspector slider, for example 0 to 1.
    /// Values assigned from code are not clamped.
    /// </summary>
    [Header("Strength Attribute Modifiers")]
    [Range(0.0f, 1.0f)]
    public float coalLoadingAttributeCoefficient = 0.7f;
    [Range(0.0f, 1.0f)]
    public float rangeWeaponAgilityEffectiveRangeCoefficient = 0.7f;

    public float hpCoefficient = 1.0f;
    public float windowResponseRangeCoefficient = 1.0f;
    public float rotationSpeed = 1000.0f;
    
    public float meleeWeaponExpCoefficient = 1.0f;
    public Color inRangeColor;
    public Color outRangeColor;
    public Color[] nameColors;

    public float enemyDetachTimeToHalt = 3;    
    public float enemyCaptureWalkDistance = 2;

    public float coverAreaSize = 2.5f;
    public float basicHealingTime = 2.0f;
    public float characterHeight = 1.7f;
    public float maxAngleForInstantRotation = 15.0f;

    public float minDistToTrain = 5.0f;
    public float minHPCoefficientForServiceable = 0.25f;
    public float minResponseDistance = 1.5f;
    public float enemyShelterUsageTime = 5.0f;

    public float enemyMinDistanceToEnterCarriage = 1.5f;
    public float riderMinDistanceToEnterCarriage = 1.8f;

    public float carriageBaseHP = 600.0f;

    /// <summary>
    /// These initializers are only defaults for a newly created instance. Values serialized in the
    /// asset replace them when it loads.
    /// </summary>
    public Vector3 defaultBallisticWeaponTargetOffset = new Vector3(0.0f, 0.7f, 0.0f);    
    public Vector3 targetStandOffset = new Vector3(0.0f, 1.5f, 0.0f);
    public Vector3 targetSitOffset = new Vector3(0.0f, 0.5f, 0.0f);
    public Vector3 weaponOffsetStayPosition = new Vector3(0.0f, 1.5f, 0.0f);
    public Vector3 weaponOffsetSitPosition = new Vector3(0.0f, 0.8f, 0.0f);
    public Vector3 throwOffsetSitPosition = new Vector3(0.2f, 1.645f, 0.7f);

    public float maxDispersion = 60.0f;

    public float meleeWeaponStrengthDamageCoefficient = 0.05f;
    public float throwDistanceStrengthCoefficient = 1.0f;

    /// <summary>
    /// Marked Obsolete and hidden from the inspector. As a public field of a serializable class it
    /// is still stored with the asset.
    /// </summary>
    [HideInInspector]
    [Obsolete]
    public float meleeWeaponStrengthCriticalChanceCoefficient = 0.01f;

    [Header("Agility Attribute Modifiers")]
    [Range(0.0f, 1.0f)]
    public float evasionCoefficient = 0.01f;
    public float agilityWeaponReloadTimeCoefficient = 0.05f;

    [Header("Intellect Attribute Modifiers")]
    public float skillExperienceGrowCoefficientPerValue = 0.02f;
    public float intellectCriticalChanceHitPerlevel = 0.02f;
    [Range(0.0f, 1.0f)]
    public float patientSwitchThreshold = 0.2f;

    /// <summary>
    /// The heal distance allows up to 10 on its slider, while the fix distance below allows only 0
    /// to 1.
    /// </summary>
    [Range(0.0f, 10.0f)]
    public float minDistanceToHeal = 1;

    [Range(0.0f, 1.0f)]
    public float minDistanceToFix = 0.2f;

    public float minMedkitToReload = 0.15f;
    public float medkitReloadSpeed = 1.0f;

    [Header("Enemy battle skills priorities")]
    public SkillTacticalPointPriorities[] skillsTacticalPointsPriorities;

    /// <summary>
    /// Derived, not authored: Init fills this array, one entry per skill, from
    /// skillsTacticalPointsPriorities, and Fini clears it to null.
    /// </summary>
    [HideInInspector]
    public NodeSearchProperties[] nodeSearchPropertiesBySkill;

    public float lastNearestTargetSwitchDelay = 3.0f;

    [Header("Collider props")]
    public float maxColliderScaleFactor = 3.0f;
    public float minColliderScaleDistance = 5.0f;
    public float maxColliderScaleDistance = 20.0f;

    public float hpDifferenceToPopUp = 1.0f;
    public float poppedUpDamageDuration = 1.0f;

    public float characterRunSpeedCoefficient = 2.0f;
    public float characterMinDistanceForRun = 4.0f;
    public float characterRunAccelerationDistance = 1.0f;
    public float characterMaxStaminaCoefficient = 1.0f;
    public float characterStaminaGrowthCoefficient = 1.0f;
    public float characterStaminaReduceRunPerMeter = 0.6f;
    public float characterMinHPForRunCoefficient = 0.25f;
    public float characterRunGroundMinDistance = 2.0f;

    [Header("Sitting")]
    public float sitRevolverReloadCoefficient = 1.3f;
    public float sitRifleReloadCoefficient = 0.7f;
    public float sitEvasionCoefficient = 1.1f;
    public float sitMeleeReloadCoefficient = 0.5f;

    [Header("Colors")]
    public Color blockedSectorTint = new Color(1.0f, 0.0f, 0.0f, 0.15f);
    public Color sectorTint = new Color(0.0f, 1.0f, 0.0f, 0.15f);

    public Color inRangeTargetColor = Color.red;
    public Color outRangeTargetColor = Color.gray;

    [Header("Materials")]
    public Material attackSectorMaterial;
    public Material lineMaterial;

    #region Morale

    [Header("Enemy battle morale settings")]
    public CharacterMoraleValues[] moraleSetting;

    #endregion

    [Header("Miscellaneous")]
    public GameObject positiveAura;
    public GameObject negativeAura;
    public GameObject abilityAura;
    public GameObject enemyBoostPointAura;

    /// <summary>
    /// These strings are hidden from the inspector but, as public fields, are still serialized.
    /// With no initializer they start as null in a new instance.
    /// </summary>
    [HideInInspector]
    public string positiveAuraUri;
    [HideInInspector]
    public string negativeAuraUri;
    [HideInInspector]
    public string abilityAuraUri;
    [HideInInspector]
    public string enemyBoostPointAuraUri;

    #region Weapon prefabs

    public GameObject hammer;
    public GameObject shovel;
    public GameObject shovelWithCoal;
    public GameObject extinguisher;
    public GameObject rammer;
    public GameObject revolver;
    #endregion

    [Header("Loot Generation")]
    public OptFloatParam perCharLevelMoney = new OptFloatParam(5, 0.4f, 0.5f);
    public List<LootLevel> loot;

    /// <summary>
    /// Unlike the aura strings, these start as string.Empty rather than null in a new instance.
    /// </summary>
    [HideInInspector]
    public string hammerUri = string.Empty;
    [HideInInspector]
    public string shovelUri = string.Empty;
    [HideInInspector]
    public string shovelWithCoalUri = string.Empty;
    [HideInInspector]
    public string extinguisherUri = string.Empty;
    [HideInInspector]
    public string rammerUri = string.Empty;
    [HideInInspector]
    public string revolverURI = string.Empty;

    /// <summary>
    /// Replaces any earlier array with a freshly generated one each time it is called, so calling
    /// it twice simply rebuilds the array from the current priorities.
    /// </summary>
    public void Init()
    {   
        nodeSearchPropertiesBySkill = TacticalPointHelper.GenerateNodeSearchProperitesForSkills(skillsTacticalPointsPriorities);        
    }

    /// <summary>
    /// Only drops the derived array. skillsTacticalPointsPriorities is kept, so a later Init can
    /// rebuild the array from it.
    /// </summary>
    public void Fini()
    {
        nodeSearchPropertiesBySkill = null;
    }
}
