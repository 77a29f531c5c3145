/*
 * Survival skill that turns its per-level data into cached values: damage taken coefficient, hit
 * point multiplier, regeneration speed and limit, and morale growth speed. The morale coefficients
 * are copied from the context once at init. UpdateVariables then refreshes the level-based values
 * at init and on each level change. Static helpers read regeneration values for any level from a
 * lazily loaded prefab, and GetSkillInfo and CompareSkills build localized tooltip lines from the
 * same level data.
 */
using System.Collections.Generic;
using UnityEngine;


public class SurviveSkill : BaseSkill<SurviveSkillContext, SurviveSkillLevelModifier, SurviveSkillContextHolder, SurviveAbility>
{
    private const string AcceptDamageString = "PHYSICAL DAMAGE RESISTANCE";
    private const string HitPointsString = "CHARACTER HEALTH POINTS";
    private const string RegenerationSpeedString = "REGENERATION SPEED";
    private const string RegenerationLimitString = "REGENERATION LIMIT";
        
    /// <summary>
    /// Shared by all instances and filled on the first access to Holder.
    /// </summary>
    private static SurviveSkillContextHolder _holder;

    private float _acceptDamageCoefficient;
    private float _hitPointsModifier;
    private float _regenerationSpeed;
    private float _regenerationLimit;


    /// <summary>
    /// Loads the prefab from Resources once and caches its holder component. If the prefab or
    /// component is missing, the result is null, loading is retried on the next access, and the
    /// static getters below throw.
    /// </summary>
    private static SurviveSkillContextHolder Holder
    {
        get
        {
            if (_holder == null)
            {
                var obj = Resources.Load<GameObject>("Database/System/Skills/SurviveSkill");
                if (obj != null)
                {
                    _holder = obj.GetComponent<SurviveSkillContextHolder>();
                }
            }
            return _holder;
        }
    }


    /// <summary>
    /// The level indexes levelModifiers directly and must lie within that array; the default
    /// context allocates 13 entries, for levels 0 to 12.
    /// </summary>
    public static float GetRegenerationSpeed(int level)
    {
        return Holder.Context.levelModifiers[level].regenerationSpeed;
    }

    public static float GetRegenerationLimit(int level)
    {
        return Holder.Context.levelModifiers[level].regenerationLimit;
    }


    /// <summary>
    /// Filled from the context in InternalSkillInit; only MoraleGrowSpeed also depends on the
    /// level.
    /// </summary>
    public float MoraleGrowCoefficient { get; private set; }
    public float MoraleDeclineCoefficient { get; private set; }
    public float MoraleGrowCoefficientEnemy { get; private set; }
    public float MoraleDeclineCoefficientEnemy { get; private set; }
    public float MoraleCoefficient { get; private set; }
    public float MoraleGrowSpeed { get; private set; }
        
    public float RegenerationSpeed { get { return _regenerationSpeed; } }
    public float RegenerationLimit { get { return _regenerationLimit; } }
    /// <summary>
    /// Reads 0 while the skill's ability is active, and otherwise the current level's damage
    /// decrease coefficient.
    /// </summary>
    public float AcceptDamageCoefficient { get { return SkillAbility.IsAbilityActive ? 0.0f : _acceptDamageCoefficient; } }
    public float HitPointsModifier { get { return _hitPointsModifier; } }

    public override string UnitTestStorageUri
    {
        get { return "SurviveSkillUnitTest"; }
    }

    public override string StorageUri
    {
        get { return "SurviveSkill"; }
    }

    public override ESkillGroup SkillGroup
    {
        get { return ESkillGroup.WillPower; }
    }

    public override ESkillKind SkillKind
    {
        get { return ESkillKind.Survive; }
    }


    /// <summary>
    /// The morale coefficients must be set before UpdateVariables runs, because it multiplies by
    /// MoraleGrowCoefficient.
    /// </summary>
    protected override void InternalSkillInit(SurviveSkillContext context)
    {
			MoraleCoefficient = context.moraleCoefficient;

			MoraleGrowCoefficient = context.moraleGrowCoefficient;
			MoraleGrowCoefficientEnemy = context.moraleGrowCoefficientEnemy;

			MoraleDeclineCoefficient = context.moraleDeclineCoefficient;
			MoraleDeclineCoefficientEnemy = context.moraleDeclineCoefficientEnemy;

        UpdateVariables(SkillLevel);
    }

    /// <summary>
    /// Cached values are refreshed before the base handling runs, so the base call already sees the
    /// new level's numbers.
    /// </summary>
    protected override void InternalOnLevelChanged(int value)
    {
        UpdateVariables(value);
        base.InternalOnLevelChanged(value);
    }

    private void UpdateVariables(int skillLevel)
    {
        // The level must be a valid index into Modifiers; for example, an amplifier of 1.2 with a
        // grow coefficient of 0.5 gives a morale growth speed of 0.6.
        var skillModifier = Modifiers[skillLevel];

					MoraleGrowSpeed = skillModifier.moraleRestoreRateApmlifier * MoraleGrowCoefficient;

        _regenerationLimit = skillModifier.regenerationLimit;
        _regenerationSpeed = skillModifier.regenerationSpeed;
        _hitPointsModifier = skillModifier.hitPointsModifier;
        _acceptDamageCoefficient = skillModifier.damageDecreaseCoefficient;
    }

    /// <summary>
    /// Lists only the values that differ from neutral for the level, so a level with default data
    /// yields an empty list.
    /// </summary>
    public override List<ItemInfo> GetSkillInfo(int skillLevel)
    {
        var skillModifier = Modifiers[skillLevel];
        var infoList = new List<ItemInfo>();

        // A coefficient below 1 is reported as the resistance gained: 0.8 is shown as 0.2.
        if (skillModifier.damageDecreaseCoefficient < 1f)
        {
            infoList.Add(new ItemInfo(AcceptDamageString.Localize(ELCategory.Tooltip), 
                                      ("+" + UIHelper.PercentToStringAdv(1.0f - skillModifier.damageDecreaseCoefficient, true)).SetColor(captionColor), 
                                      ItemInfo.Type.Basic));
        }
        // Hit points are shown as the excess over 1, so 1.15 is reported as 0.15.
        if (skillModifier.hitPointsModifier > 1f)
        {
            infoList.Add(new ItemInfo(HitPointsString.Localize(ELCategory.Tooltip), 
                                      ("+" + UIHelper.PercentToStringAdv(skillModifier.hitPointsModifier - 1.0f, true)).SetColor(captionColor), 
                                      ItemInfo.Type.Basic));
        }
        // Regeneration lines appear only for positive speed and limit values.
        if (skillModifier.regenerationSpeed > 0)
        {
            infoList.Add(new ItemInfo(RegenerationSpeedString.Localize(ELCategory.Tooltip), 
                                      ("+" +UIHelper.HealHoursSpeedToString(skillModifier.regenerationSpeed, "F")).SetColor(captionColor), 
                                      ItemInfo.Type.Basic));
        }
        if (skillModifier.regenerationLimit > 0)
        {
            infoList.Add(new ItemInfo(RegenerationLimitString.Localize(ELCategory.Tooltip), 
                                      UIHelper.PercentToString(skillModifier.regenerationLimit, true).SetColor(captionColor), 
                                      ItemInfo.Type.Basic));
        }

        return infoList;
    }

    /// <summary>
    /// Describes level rhs against level lhs: each line shows the rhs value and, when it changed,
    /// the difference. forceEquals also emits lines whose values are equal.
    /// </summary>
    public override List<ItemInfo> CompareSkills(int lhs, int rhs, bool forceEquals = false)
    {
        var infoList = new List<ItemInfo>();

        // Out-of-range or identical levels give an empty list; lhs must be below MaxSkillLevel,
        // while rhs may equal it.
        if (lhs >= 0 && rhs >= 0 && lhs < MaxSkillLevel && rhs <= MaxSkillLevel && lhs != rhs)
        {
            var lhsModifier = Modifiers[lhs];
            var rhsModifier = Modifiers[rhs];
            // Computed as lhs minus rhs because a lower coefficient means more resistance; for
            // example, 0.9 to 0.8 gives 0.1 with a plus sign.
            var acceptDamageDif = lhsModifier.damageDecreaseCoefficient - rhsModifier.damageDecreaseCoefficient;
            var acceptChanged = MathHelper.AreFloatsNotEqual(acceptDamageDif, 0);
            if (acceptChanged || forceEquals)
            {
                var sign = acceptDamageDif > 0 ? "+" : string.Empty;

                infoList.Add(new ItemInfo(AcceptDamageString.Localize(ELCategory.Tooltip), 
                                          ("+" + UIHelper.PercentToStringAdv(1.0f - rhsModifier.damageDecreaseCoefficient, true)).SetColor(captionColor), 
                                          (acceptChanged ? ("(" + sign + UIHelper.PercentToStringAdv(acceptDamageDif, true) + ")").SetColor(skillPositive) : string.Empty)));
            }

            // From here the differences are rhs minus lhs, and a negative difference gets no added
            // plus sign.
            var hitPointsDif = rhsModifier.hitPointsModifier - lhsModifier.hitPointsModifier;
            var hitPointsChanged = MathHelper.AreFloatsNotEqual(hitPointsDif, 0);
            if (hitPointsChanged || forceEquals)
            {
                var sign = hitPointsDif > 0 ? "+" : string.Empty;

                infoList.Add(new ItemInfo(HitPointsString.Localize(ELCategory.Tooltip), 
                                          ("+" + UIHelper.PercentToStringAdv(rhsModifier.hitPointsModifier - 1.0f, true)).SetColor(captionColor), 
                                          (hitPointsChanged ? ("(" + sign + UIHelper.PercentToStringAdv(hitPointsDif, true) + ")").SetColor(skillPositive) : string.Empty)));
            }

            var regenSpeedDif = rhsModifier.regenerationSpeed - lhsModifier.regenerationSpeed;
            // Regeneration speed is skipped entirely when the rhs value is zero, even with
            // forceEquals or when lhs had a nonzero value.
            if (MathHelper.AreFloatsNotEqual(rhsModifier.regenerationSpeed, 0))
            {
                var regenChanged = MathHelper.AreFloatsNotEqual(regenSpeedDif, 0);
                if (regenChanged || forceEquals)
                {
                    var sign = regenSpeedDif > 0 ? "+" : string.Empty;

                    infoList.Add(new ItemInfo(RegenerationSpeedString.Localize(ELCategory.Tooltip), 
                                              ("+" + UIHelper.HealHoursSpeedToString(rhsModifier.regenerationSpeed, "F")).SetColor(captionColor), 
                                              regenChanged ? (sign + UIHelper.HealHoursSpeedToString(regenSpeedDif, "F")).SetColor(skillPositive) : string.Empty));
                }
            }
            

            // The limit follows the same zero rule, and its difference is shown without the
            // parentheses used for damage and hit points.
            var regenLimitDif = rhsModifier.regenerationLimit - lhsModifier.regenerationLimit;
            if (MathHelper.AreFloatsNotEqual(rhsModifier.regenerationLimit, 0))
            {
                var limitChanged = MathHelper.AreFloatsNotEqual(regenLimitDif, 0);
                if (limitChanged || forceEquals)
                {
                    var sign = regenLimitDif > 0 ? "+" : string.Empty;

                    infoList.Add(new ItemInfo(RegenerationLimitString.Localize(ELCategory.Tooltip), 
                                              UIHelper.PercentToString(rhsModifier.regenerationLimit, true).SetColor(captionColor), 
                                              limitChanged ? (sign + UIHelper.PercentToString(regenLimitDif, true)).SetColor(skillPositive) : string.Empty));
                }
            }
        }

        return infoList;
    }
}
