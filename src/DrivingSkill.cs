/*
 * Turns per-level driving modifiers into cached coefficients and tooltip rows. On init and on
 * every level change, the modifier for that level is read from Modifiers, and its booster
 * recharge, damage reduction and breakage values are cached. Damage reduction is exposed through a
 * property that yields 0 while the skill ability is active. GetSkillInfo describes one level and
 * CompareSkills describes the step between two levels, each as a list of localized, colored
 * ItemInfo rows.
 */
using System.Collections.Generic;
using UnityEngine;

public class DrivingSkill : BaseSkill<DrivingSkillContext, DrivingSkillLevelModifier, DrivingSkillContextHolder, DrivingAbility>
{
	private const string DamageReduction = "TRAIN DAMAGE RESISTANCE";
	private const string BoosterRechargeSpeed = "BOOSTER RECHARGE SPEED";
    private const string BreakageProbabilityReduction = "BREAKAGE CHANCE REDUCTION";

    [System.Obsolete]
    public float MiniMapScaleCoefficient { get; private set; }
    public float FAFCoolDownTimeCoefficient { get; private set; }
    /// <summary>
    /// Returns 0 whenever SkillAbility.IsAbilityActive is true, and otherwise the value that
    /// UpdatedVariables cached for the current level.
    /// </summary>
    public float LocomotiveDamageReductionCoefficient { get { return SkillAbility.IsAbilityActive ? 0 : _cachedDamageReductionCoefficient; } }
    public float BreakageProbabilityReductionCoefficient { get; private set; }

    public override string StorageUri => "DrivingSkill";
    public override ESkillGroup SkillGroup => ESkillGroup.Agility;
    public override ESkillKind SkillKind => ESkillKind.Driving;

    private float _cachedDamageReductionCoefficient;

    protected override void InternalSkillInit(DrivingSkillContext context)
    {
        // Seeds the caches from the level held at init time, so the coefficients are valid before
        // any level change happens.
        UpdatedVariables(SkillLevel);
    }

    protected override void InternalOnLevelChanged(int value)
    {
        // Caches are refreshed before the base handler runs, so they already match the new level
        // when it does.
        UpdatedVariables(value);
		base.InternalOnLevelChanged(value);
    }

    private void UpdatedVariables(int skillLevel)
    {
        // skillLevel is used directly as an index into Modifiers, so it must name an existing
        // level entry.
        var drivingSkillLevelModifier = Modifiers[skillLevel];
		
        FAFCoolDownTimeCoefficient = drivingSkillLevelModifier.FAFRechargeTimeCoefficient;
        _cachedDamageReductionCoefficient = drivingSkillLevelModifier.damageReductionCoefficient;
        BreakageProbabilityReductionCoefficient = drivingSkillLevelModifier.breakageProbabilityReductionCoefficient;
    }
	
    public override List<ItemInfo> GetSkillInfo(int skillLevel)
    {
        var levelModifier = Modifiers[skillLevel];
        var list = new List<ItemInfo>();
        // A coefficient below 1 means a reduction and is shown as 1 minus the coefficient, so 0.8
        // passes 0.2 to the percent formatter. At 1 or above, no row is added.
        if (levelModifier.damageReductionCoefficient < 1)
        {
            list.Add(new ItemInfo(DamageReduction.Localize(ELCategory.Tooltip),
                UIHelper.PercentToStringAdv(1 - levelModifier.damageReductionCoefficient).SetColor(captionColor)));
        }
        // Values above 1 mean a faster recharge and are shown as the excess with a leading plus,
        // so 1.25 passes 0.25.
        if (levelModifier.FAFRechargeTimeCoefficient > 1)
        {
            list.Add(new ItemInfo(BoosterRechargeSpeed.Localize(ELCategory.Tooltip),
                ("+" + UIHelper.PercentToStringAdv(levelModifier.FAFRechargeTimeCoefficient - 1)).SetColor(captionColor)));
        }
        if (levelModifier.breakageProbabilityReductionCoefficient < 1)
        {
            list.Add(new ItemInfo(BreakageProbabilityReduction.Localize(ELCategory.Tooltip),
                UIHelper.PercentToStringAdv(1 - levelModifier.breakageProbabilityReductionCoefficient).SetColor(captionColor)));
        }
		
        return list;
    }

    public override List<ItemInfo> CompareSkills(int lhs, int rhs, bool forceEquals = false)
    {
        var list = new List<ItemInfo>();

        // Rows are built only when both levels are non-negative and differ, lhs is below
        // MaxSkillLevel and rhs is at most MaxSkillLevel. Otherwise the list comes back empty.
        if (lhs >= 0 && rhs >= 0 && lhs < MaxSkillLevel && rhs <= MaxSkillLevel && lhs != rhs)
        {
            var leftLevelModifier = Modifiers[lhs];
            var rightLevelModifier = Modifiers[rhs];

            {
                // Left minus right, so a lower right coefficient (more reduction) is positive:
                // left 0.9 and right 0.8 give 0.1 with a plus, beside the right level's 0.2.
                var compareResult = leftLevelModifier.damageReductionCoefficient - rightLevelModifier.damageReductionCoefficient;
                var isNotZero = MathHelper.AreFloatsNotEqual(compareResult);
                // With forceEquals, an unchanged stat still gets a row, but its difference text is
                // empty.
                if (isNotZero || forceEquals)
                {
                    var prefix = compareResult > 0 ? "+" : string.Empty;
                    list.Add(new ItemInfo(DamageReduction.Localize(ELCategory.Tooltip),
                        UIHelper.PercentToStringAdv(1 - rightLevelModifier.damageReductionCoefficient).SetColor(captionColor),
                        isNotZero ? ("(" + prefix + UIHelper.PercentToStringAdv(compareResult) + ")").SetColor(skillPositive)
                            : string.Empty));
                }
            }
            
            {
                // The order is reversed here because a higher recharge coefficient is the better
                // value, so going from 1.1 to 1.3 gives +0.2.
                var compareResult = rightLevelModifier.FAFRechargeTimeCoefficient - leftLevelModifier.FAFRechargeTimeCoefficient;
                var isNotZero = MathHelper.AreFloatsNotEqual(compareResult);
                if (isNotZero || forceEquals)
                {
                    var prefix = compareResult > 0 ? "+" : string.Empty;
                    list.Add(new ItemInfo(BoosterRechargeSpeed.Localize(ELCategory.Tooltip),
                        ("+" + UIHelper.PercentToStringAdv(rightLevelModifier.FAFRechargeTimeCoefficient - 1)).SetColor(captionColor),
                        isNotZero ? ("(" + prefix + UIHelper.PercentToStringAdv(compareResult) + ")").SetColor(skillPositive)
                            : string.Empty));
                }
            }

            {
                // Same orientation as damage reduction: a drop in the coefficient shows as a
                // positive difference.
                var compareResult = leftLevelModifier.breakageProbabilityReductionCoefficient - rightLevelModifier.breakageProbabilityReductionCoefficient;
                var isNotZero = MathHelper.AreFloatsNotEqual(compareResult);
                if (isNotZero || forceEquals)
                {
                    var prefix = compareResult > 0 ? "+" : string.Empty;
                    list.Add(new ItemInfo(BreakageProbabilityReduction.Localize(ELCategory.Tooltip),
                        UIHelper.PercentToStringAdv(1 - rightLevelModifier.breakageProbabilityReductionCoefficient).SetColor(captionColor),
                        isNotZero ? ("(" + prefix + UIHelper.PercentToStringAdv(compareResult) + ")").SetColor(skillPositive)
                            : string.Empty));
                }
            }
        }

        return list;
    }
}
