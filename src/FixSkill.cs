/*
 * Caches per-level repair values and decides whether a fixable target can be repaired. On init and
 * on each level change, the level's modifier supplies fix speed, the maximum relative HP that
 * repair may reach and the repair kit base HP. The modifier is then handed to SkillAbility. Fix
 * speed is scaled by the ability's amount coefficient while the ability is active. GetSkillInfo
 * and CompareSkills build tooltip rows for one level or for the step between two.
 */
using System.Collections.Generic;

public class FixSkill : BaseSkill<FixSkillContext, FixSkillLevelModifier, FixSkillContextHolder, FixAbility>
{
	private const string FixSpeedString = "FIX SPEED";
	private const string RepairKitBaseHpString = "REPAIR KIT BASE HP";

    public float MaxFixHpCoefficient { get; private set; }
    public float RepairKitBaseHp { get; private set; }
    public float FixSpeed { get { return SkillAbility.IsAbilityActive ? _cachedFixSpeed * SkillAbility.AbilityFixAmountCoefficient : _cachedFixSpeed; } }

    public override string UnitTestStorageUri => "FixSkillUnitTest";
    public override string StorageUri => "FixSkill";
    public override ESkillGroup SkillGroup => ESkillGroup.Intellect;
    public override ESkillKind SkillKind => ESkillKind.Fix;

    private float _cachedFixSpeed;

    public bool CanFix(IFixable fixable)
    {
        // All four conditions must hold: level above 0, relative HP strictly below the cap, HP
        // above 0 and a positive kit HP. With a cap of 0.5, a target at 0.6 is refused, and a
        // target at 0 HP is refused regardless of the cap.
        return SkillLevel > 0 && fixable.RelativeHp < MaxFixHpCoefficient && fixable.Hp > 0 && RepairKitBaseHp > 0;
    }

    protected override void InternalSkillInit(FixSkillContext context)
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
        var value = Modifiers[skillLevel];
        _cachedFixSpeed = value.fixSpeedSkillValue;
        MaxFixHpCoefficient = value.maxFixHpCoefficient;
        RepairKitBaseHp = value.repairKitBaseHp;

        // The ability gets the modifier only after the caches are set.
        SkillAbility.UpdateAbility(value);
    }

    public override List<ItemInfo> GetSkillInfo(int skillLevel)
    {
        var levelModifier = Modifiers[skillLevel];
        var list = new List<ItemInfo>();

        list.Add(new ItemInfo(FixSpeedString.Localize(ELCategory.Tooltip), UIHelper.HealSpeedToString(levelModifier.fixSpeedSkillValue).SetColor(captionColor)));
        // The repair kit row appears only when the kit HP is nonzero.
        if (MathHelper.AreFloatsNotEqual(levelModifier.repairKitBaseHp, 0))
        {
            list.Add(new ItemInfo(RepairKitBaseHpString.Localize(ELCategory.Tooltip),
                UIHelper.HitPointsToString(levelModifier.repairKitBaseHp).SetColor(captionColor)));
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

            // Right minus left, so faster repair at the right level gives a positive difference.
            var compareResult = rightLevelModifier.fixSpeedSkillValue - leftLevelModifier.fixSpeedSkillValue;
            var isNotZero = MathHelper.AreFloatsNotEqual(compareResult);
            if (isNotZero || forceEquals)
            {
                var prefix = compareResult > 0 ? "+" : string.Empty;
                list.Add(new ItemInfo(FixSpeedString.Localize(ELCategory.Tooltip),
                    UIHelper.HealSpeedToString(rightLevelModifier.fixSpeedSkillValue).SetColor(captionColor),
                    isNotZero ? ("(" + prefix + UIHelper.HealSpeedToString(compareResult) + ")").SetColor(skillPositive)
                        : string.Empty));
            }

            var repairKitBaseHp = rightLevelModifier.repairKitBaseHp - leftLevelModifier.repairKitBaseHp;
            var isNotZeroRepairKitBaseHp = MathHelper.AreFloatsNotEqual(repairKitBaseHp);
            var isNotZeroNewRepairKitBaseHp = MathHelper.AreFloatsNotEqual(rightLevelModifier.repairKitBaseHp);
            // No kit row is shown when the right level has no kit HP, even if forceEquals is set.
            if (isNotZeroNewRepairKitBaseHp)
            {
                if (isNotZeroRepairKitBaseHp || forceEquals)
                {
                    var prefix = repairKitBaseHp > 0 ? "+" : string.Empty;
                    list.Add(new ItemInfo(RepairKitBaseHpString.Localize(ELCategory.Tooltip),
                        UIHelper.HitPointsToString(rightLevelModifier.repairKitBaseHp).SetColor(captionColor),
                        isNotZeroRepairKitBaseHp ? ("(" + prefix + UIHelper.HitPointsToString(repairKitBaseHp) + ")").SetColor(skillPositive)
                            : string.Empty));
                }
            }
        }

        return list;
    }
}
