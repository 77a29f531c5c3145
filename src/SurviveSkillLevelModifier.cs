/*
 * Survival data for one level; the defaults of 1 for the coefficients and 0 for regeneration leave
 * a level neutral.
 */
using System;
using UnityEngine;

[Serializable]
public class SurviveSkillLevelModifier : BaseSkillLevelModifier
{
    [HideInInspector]
	public float moraleRestoreRateApmlifier;

    public float regenerationSpeed;
    public float regenerationLimit;
    public float damageDecreaseCoefficient = 1f;
    public float hitPointsModifier = 1f;
}
