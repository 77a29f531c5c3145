/*
 * Serializable inspector data for one skill: its name and description, its ability's text and
 * one-shot flag, and one modifier per level, which BaseSkill.InitWithContext copies into the skill
 * and its ability.
 */
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class BaseSkillContext<TM> where TM : BaseSkillLevelModifier
{
    [Header("========================== Skill context ==========================")]
    public string skillName;
    /// <summary>
    /// FormerlySerializedAs keeps descriptions that were saved under the earlier field name.
    /// </summary>
    [Multiline, FormerlySerializedAs("skilDescription")]   public string skillDescription;

    [Header("========================== Ability context ==========================")]
    [Header("Ability base properties")]
    public string   abilityName;
    [Multiline]     public string abilityDescription;
    public          bool isOneShotAbility;

    [Header("========================== Modifiers ==========================")]
    public TM[] levelModifiers = new TM[13];

    public float baseAbilityReloadTime                  = 60f;
    public float abilityReloadTimePerSkillAmplifier     = -2f;

    public float baseAbilityActiveTime                  = 5f;
    public float abilityActiveTimePerSkillAmplifier     = 1f;
}
