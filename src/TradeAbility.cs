/*
 * Passive trade ability that holds a per-level multiplier for money from marauders. Its info and
 * comparison lines show the part above 1 as a percent, and both stay empty when the level's
 * multiplier is exactly 1.
 */
using System.Collections.Generic;

public class TradeAbility : BaseAbility<TradeSkillLevelModifier>
{
    private const string MarauderString = "MARAUDER MONEY";
	
    public TradeAbility()
    {
    }

    public float MarauderMoneyModifier { get; private set; }

    protected override void InternalUpdateAbility(TradeSkillLevelModifier modifier)
    {
        MarauderMoneyModifier = modifier.marauderMoneyModifier;
    }
	
    public override EAbilityType AbilityType
    {
        get { return EAbilityType.PassiveAbility; }
    }
	
    protected override List<ItemInfo> GetInfoInternal(TradeSkillLevelModifier modifier)
    {
        List<ItemInfo> result = new List<ItemInfo>();

        // Example: 1.2 is shown as + the percent of 0.2, and 1 adds nothing.
        if (MathHelper.AreFloatsNotEqual(modifier.marauderMoneyModifier, 1f))
        {
            result.Add(new ItemInfo(MarauderString.Localize(ELCategory.Person), ("+" + UIHelper.PercentToString(modifier.marauderMoneyModifier - 1).Localize(ELCategory.UGUI)).SetColor(captionColor), ItemInfo.Type.Basic));
        }

        return result;
    }

    protected override List<ItemInfo> CompareInternal(TradeSkillLevelModifier lhs, TradeSkillLevelModifier rhs, bool forceEquals = false)
    {
        List<ItemInfo> result = new List<ItemInfo>();

        float amplifier                     = rhs.marauderMoneyModifier - lhs.marauderMoneyModifier;
        bool marauderMoneyAmplifierEquals   = MathHelper.AreFloatsNotEqual(rhs.marauderMoneyModifier, 1f);
        bool amplifierNotEquals             = MathHelper.AreFloatsNotEqual(amplifier, 0);
        // When rhs is exactly 1 the list stays empty, even with forceEquals.
        if (marauderMoneyAmplifierEquals)
        {
            if (amplifierNotEquals || forceEquals)
            {
                // Example: lhs 1.1 and rhs 1.2 give + the percent of 0.2, with a bracketed + the
                // percent of 0.1; a decrease gets no added +.
                string additionalString = amplifier > 0 ? "+" : string.Empty;
                result.Add(new ItemInfo(MarauderString.Localize(ELCategory.Person), ("+" + UIHelper.PercentToString(rhs.marauderMoneyModifier - 1f)).SetColor(captionColor), amplifierNotEquals ? ("(" + additionalString + UIHelper.PercentToString(amplifier) + ")").SetColor(skillPositive) : string.Empty));
            }
        }
        return result;
    }
}
