/// <summary>
/// Boost ability that keeps the current level's extinguish-speed coefficient in a public property.
/// The info panel shows the part of that coefficient above 1 as a percentage bonus.
/// </summary>
public class ExtinguishAbility : BaseAbility<ExtinguishSkillLevelModifier>
{
    protected override void InternalUpdateAbility(ExtinguishSkillLevelModifier modifier)
    {
        // Only the coefficient is stored. Before the first update it reads 0.
        AbilityExtinguishSpeedCoefficient = modifier.abilityExtinguishSpeedCoefficient;
    }


    public override EAbilityType AbilityType
    {
        get
        {
            return EAbilityType.BoostAbility;
        }
    }

    public float AbilityExtinguishSpeedCoefficient { get; private set; }


    private const string ExtinguishSpeedBoost = "EXTINGUISH SPEED BOOST";

    protected override System.Collections.Generic.List<ItemInfo> GetInfoInternal(ExtinguishSkillLevelModifier modifier)
    {
        System.Collections.Generic.List<ItemInfo> storeInfo = new System.Collections.Generic.List<ItemInfo>();

        // A coefficient of 1 or less is not a bonus, so no row is added. A coefficient of 1.25
        // shows "+" followed by PercentToString(0.25).
        if (modifier.abilityExtinguishSpeedCoefficient > 1.0f)
        {
            // This text reads the modifier passed in, so it reflects the requested level.
            storeInfo.Add(new ItemInfo(ExtinguishSpeedBoost.Localize(ELCategory.Person), ("+" + UIHelper.PercentToString(modifier.abilityExtinguishSpeedCoefficient - 1.0f, true)).SetColor(captionColor)));
        }

        return storeInfo;
    }

    protected override System.Collections.Generic.List<ItemInfo> CompareInternal(ExtinguishSkillLevelModifier lhs, ExtinguishSkillLevelModifier rhs, bool forceEquals = false)
    {
        System.Collections.Generic.List<ItemInfo> storeInfo = new System.Collections.Generic.List<ItemInfo>();

        // The difference is rhs minus lhs. Going from 1.2 to 1.5 shows the bonus built from 0.5
        // and the change built from 0.3 in brackets. forceEquals keeps the row for equal levels
        // with an empty bracket.
        float extinguishSpeed = rhs.abilityExtinguishSpeedCoefficient - lhs.abilityExtinguishSpeedCoefficient;
        bool extinguishSpeedNotEquals = MathHelper.AreFloatsNotEqual(extinguishSpeed, 0f);
        if (extinguishSpeedNotEquals || forceEquals)
        {
            string sign = extinguishSpeed > 0 ? "+" : string.Empty;
            storeInfo.Add(new ItemInfo(ExtinguishSpeedBoost.Localize(ELCategory.Person), ("+" + UIHelper.PercentToString(rhs.abilityExtinguishSpeedCoefficient - 1.0f, true)).SetColor(captionColor), extinguishSpeedNotEquals ? ("(" + sign + UIHelper.PercentToString(extinguishSpeed, true) + ")").SetColor(skillPositive) : string.Empty));
        }

        return storeInfo;
    }
}
