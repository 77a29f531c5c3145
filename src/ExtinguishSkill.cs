/*
 * Caches per-level extinguish speed and fire damage coefficient and describes levels as tooltip
 * rows. Each init or level change first pushes the level's modifier to SkillAbility and then
 * refreshes the caches. While the ability is active, the fire coefficient reads as 0 and
 * extinguish speed is multiplied by the ability's coefficient. GetSkillInfo and CompareSkills
 * build localized, colored ItemInfo lists for one level or for the step between two.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class ExtinguishSkill : BaseSkill<ExtinguishSkillContext, ExtinguishSkillLevelModifier, ExtinguishSkillContextHolder, ExtinguishAbility>
{
	private const string ExtinguishString = "EXTINGUISH SPEED";
	private const string FireProtectString = "FIRE DAMAGE RESISTANCE";

    public float FireAcceptCoefficient { get { return SkillAbility.IsAbilityActive ? 0 : _fireAcceptCoefficient; } }
    /// <summary>
    /// With a cached speed of 6 and an ability coefficient of 1.5, an active ability yields 9.
    /// </summary>
    public float ExtinguishSpeed { get { return SkillAbility.IsAbilityActive ? _cachedExtinguishSpeed * SkillAbility.AbilityExtinguishSpeedCoefficient : _cachedExtinguishSpeed; } }

    public override string StorageUri => "ExtinguishSkill";
    public override ESkillGroup SkillGroup => ESkillGroup.WillPower;
    public override ESkillKind SkillKind => ESkillKind.Extinguish;

    private float _cachedExtinguishSpeed;
    private float _fireAcceptCoefficient;

    protected override void InternalSkillInit(ExtinguishSkillContext context)
    {
        UpdateVariables(SkillLevel);
    }

    protected override void InternalOnLevelChanged(int value)
    {
        UpdateVariables(value);
		base.InternalOnLevelChanged(value);
    }

    private void UpdateVariables(int skillLevel)
    {
        var modifier = Modifiers[skillLevel];
        // The ability receives the modifier before the caches change, so it tracks the same level
        // as the skill.
        SkillAbility.UpdateAbility(modifier);
        _fireAcceptCoefficient = modifier.fireDamageDecreaseCoefficient;
        _cachedExtinguishSpeed = modifier.extinguishSpeed;
    }

    public override List<ItemInfo> GetSkillInfo(int skillLevel)
    {
        var levelModifier = Modifiers[skillLevel];
        var list = new List<ItemInfo>();

        // The speed row is always present and shows the raw number, not a percentage.
        list.Add(new ItemInfo(ExtinguishString.Localize(ELCategory.Tooltip), levelModifier.extinguishSpeed.ToString().SetColor(captionColor)));
        if (levelModifier.fireDamageDecreaseCoefficient < 1)
        {
            list.Add(new ItemInfo(FireProtectString.Localize(ELCategory.Tooltip),
                UIHelper.PercentToStringAdv(1 - levelModifier.fireDamageDecreaseCoefficient).SetColor(captionColor)));
        }

        return list;
    }

    public override List<ItemInfo> CompareSkills(int lhs, int rhs, bool forceEquals = false)
    {
        var list = new List<ItemInfo>();

        if (lhs >= 0 && rhs >= 0 && lhs < MaxSkillLevel && rhs <= MaxSkillLevel && lhs != rhs)
        {
            var leftLevelModifier = Modifiers[lhs];
            var rightLevelModifier = Modifiers[rhs];

            // The speed difference is printed as a plain number: going from 6 to 6.5 shows (+0.5).
            var compareResult = rightLevelModifier.extinguishSpeed - leftLevelModifier.extinguishSpeed;
            var isNotZero = MathHelper.AreFloatsNotEqual(compareResult);
            if (isNotZero || forceEquals)
            {
                var prefix = compareResult > 0 ? "+" : string.Empty;
                list.Add(new ItemInfo(ExtinguishString.Localize(ELCategory.Tooltip),
                    rightLevelModifier.extinguishSpeed.ToString().SetColor(captionColor),
                    isNotZero ? ("(" + prefix + compareResult + ")").SetColor(skillPositive)
                        : string.Empty));
            }
            
            // Left minus right, so a lower right coefficient, which means more resistance, gives a
            // positive difference.
            var fireCompareResult = leftLevelModifier.fireDamageDecreaseCoefficient - rightLevelModifier.fireDamageDecreaseCoefficient;
            // The resistance row is skipped when the right level has no resistance (coefficient
            // 1), even if the left level had some.
            var isRightNotOneFire = MathHelper.AreFloatsNotEqual(rightLevelModifier.fireDamageDecreaseCoefficient, 1f);
            var isNotZeroFire = MathHelper.AreFloatsNotEqual(fireCompareResult);
            if (isRightNotOneFire && (isNotZeroFire || forceEquals))
            {
                var prefix = fireCompareResult > 0 ? "+" : string.Empty;
                list.Add(new ItemInfo(FireProtectString.Localize(ELCategory.Tooltip),
                    UIHelper.PercentToStringAdv(1 - rightLevelModifier.fireDamageDecreaseCoefficient).SetColor(captionColor),
                    isNotZeroFire ? ("(" + prefix + UIHelper.PercentToStringAdv(fireCompareResult) + ")").SetColor(skillPositive)
                        : string.Empty));
            }
        }

        return list;
    }
}
