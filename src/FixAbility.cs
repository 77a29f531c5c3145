/// <summary>
/// Boost ability that keeps the current level's repair-amount coefficient in a public property. The
/// info panel shows the part above 1 as a repair-speed bonus, both for one level and as a change
/// between two levels.
/// </summary>
public class FixAbility : BaseAbility<FixSkillLevelModifier>
{
    protected override void InternalUpdateAbility(FixSkillLevelModifier modifier)
    {
        // Stores the level's coefficient, which is 0 until the first update.
        AbilityFixAmountCoefficient = modifier.abilityFixAmountCoefficient;
    }

    public override EAbilityType AbilityType
    {
        get
        {
            return EAbilityType.BoostAbility;
        }
    }

    public float AbilityFixAmountCoefficient { get; private set; }

    protected override System.Collections.Generic.List<ItemInfo> GetInfoInternal(FixSkillLevelModifier modifier)
    {
        System.Collections.Generic.List<ItemInfo> storeInfo = new System.Collections.Generic.List<ItemInfo>();

        // Only coefficients above 1 count as a bonus. For example, 1.4 shows "+" followed by
        // PercentToString(0.4).
        if (modifier.abilityFixAmountCoefficient > 1.0f)
        {
            storeInfo.Add(new ItemInfo("REPAIR SPEED".Localize(ELCategory.Person), ("+" + UIHelper.PercentToString(modifier.abilityFixAmountCoefficient - 1.0f, true)).SetColor(captionColor)));
        }

        return storeInfo;
    }

    protected override System.Collections.Generic.List<ItemInfo> CompareInternal(FixSkillLevelModifier lhs, FixSkillLevelModifier rhs, bool forceEquals = false)
    {
        System.Collections.Generic.List<ItemInfo> storeInfo = new System.Collections.Generic.List<ItemInfo>();

        // With lhs 1.1 and rhs 1.3, the row shows the bonus from 0.3 and the change "(+" from 0.2
        // ")". With equal values the row appears only when forceEquals is set, and then with no
        // bracket text.
        float fixSpeed = rhs.abilityFixAmountCoefficient - lhs.abilityFixAmountCoefficient;
        bool fixSpeedNotEquals = MathHelper.AreFloatsNotEqual(fixSpeed, 0f);
        if (fixSpeedNotEquals || forceEquals)
        {
            string sign = fixSpeed > 0 ? "+" : string.Empty;
            storeInfo.Add(new ItemInfo("REPAIR SPEED".Localize(ELCategory.Person), ("+" + UIHelper.PercentToString(rhs.abilityFixAmountCoefficient - 1.0f, true)).SetColor(captionColor), fixSpeedNotEquals ? ("(" + sign + UIHelper.PercentToString(fixSpeed, true) + ")").SetColor(skillPositive) : string.Empty));
        }

        return storeInfo;
    }
}
