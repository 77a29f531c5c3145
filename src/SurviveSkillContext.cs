/*
 * Tunable data for the survival skill: morale coefficients for the character and for enemies, plus
 * one level modifier per level.
 */
using System;
using UnityEngine;

[Serializable]
public class SurviveSkillContext : BaseSkillContext<SurviveSkillLevelModifier>
{
    const int SkillsCount = 13;

    [Header("Morale")]
    public float moraleCoefficient = 1f;

    public float moraleGrowCoefficient = 1f;
    public float moraleDeclineCoefficient = 1f;

    public float moraleGrowCoefficientEnemy = 1f;
    public float moraleDeclineCoefficientEnemy = 1f;

    public float moraleGrowAmplifierPerLevel = 0.5f;

    [Header("Willpower values (for editro)")]
    public float minAcceptDamageCoefficient = 0.7f;

    public SurviveSkillContext()
    {
        // Fills all 13 level indexes with non-null entries that hold neutral defaults.
        levelModifiers = new SurviveSkillLevelModifier[SkillsCount];
        for (var i = 0; i < levelModifiers.Length; i++)
        {
            levelModifiers[i] = new SurviveSkillLevelModifier();
        }
    }
}
