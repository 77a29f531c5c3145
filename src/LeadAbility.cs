/// <summary>
/// Passive leadership skill that stores a morale amount and an effect radius from the current
/// level. Execute finds allies within that radius and, when the ability can be used, raises each
/// ally's morale by the stored amount and clears the active flag. The info panel shows the morale
/// boost and range.
/// </summary>
public class LeadAbility : BaseAbility<LeadSkillLevelModifier>
{
    public override EAbilityType AbilityType
    {
        get
        {
            return EAbilityType.PassiveAbility;
        }
    }

    public float AbilityInstantMoraleRestoreValue { get; private set; }

    public float EffectRadius { get; private set; }


    protected override System.Collections.Generic.List<ItemInfo> GetInfoInternal(LeadSkillLevelModifier modifier)
    {
        System.Collections.Generic.List<ItemInfo> storeInfo = new System.Collections.Generic.List<ItemInfo>();
        // Each value gets a row only when positive, formatted with one decimal, so 2.5 shows
        // "+2.5".
        if (modifier.abilityInstantMoraleRestoreCount > 0f)
        {
            storeInfo.Add(new ItemInfo("MORALE BOOST AMOUNT".Localize(ELCategory.Person), ("+" + modifier.abilityInstantMoraleRestoreCount.ToString("F1")).SetColor(captionColor)));
        }
        if (modifier.leadershipEffectRadius > 0f)
        {
            storeInfo.Add(new ItemInfo("RANGE".Localize(ELCategory.Person), modifier.leadershipEffectRadius.ToString("F1").SetColor(captionColor)));
        }
        return storeInfo;
    }

    protected override System.Collections.Generic.List<ItemInfo> CompareInternal(LeadSkillLevelModifier lhs, LeadSkillLevelModifier rhs, bool forceEquals = false)
    {
        System.Collections.Generic.List<ItemInfo> storeInfo = new System.Collections.Generic.List<ItemInfo>();

        float moraleValue = rhs.abilityInstantMoraleRestoreCount - lhs.abilityInstantMoraleRestoreCount;
        bool healValueNotEquals = MathHelper.AreFloatsNotEqual(moraleValue, 0f);
        // The forceEquals argument is not read here. Morale and range rows appear only when the
        // two levels differ, for example 3 to 5 points gives "(+2...)".
        if (healValueNotEquals)
        {
            string sign = moraleValue > 0 ? "+" : string.Empty;
            storeInfo.Add(new ItemInfo("MORALE BOOST AMOUNT".Localize(ELCategory.Person), ("+" + rhs.abilityInstantMoraleRestoreCount + "points".Localize()).SetColor(captionColor), ("(" + sign + moraleValue + "points".Localize() + ")").SetColor(skillPositive)));
        }

        // The range difference is rhs minus lhs and is formatted through DistanceToString, unlike
        // the one-decimal text in GetInfoInternal.
        float leadershipEffectRadiusValue = rhs.leadershipEffectRadius - lhs.leadershipEffectRadius;
        bool leadershipValueNotEquals = MathHelper.AreFloatsNotEqual(leadershipEffectRadiusValue, 0f);
        if (leadershipValueNotEquals)
        {
            string sign = leadershipEffectRadiusValue > 0 ? "+" : string.Empty;
            storeInfo.Add(new ItemInfo("RANGE".Localize(ELCategory.Person), UIHelper.DistanceToString(rhs.leadershipEffectRadius).SetColor(captionColor), ("(" + sign + UIHelper.DistanceToString(leadershipEffectRadiusValue) + ")").SetColor(skillPositive)));
        }

        return storeInfo;
    }

    protected override void InternalUpdateAbility(LeadSkillLevelModifier modifier)
    {
        // Execute reads both values, so they stay 0 (no allies in range, no morale added) until
        // this runs for a level.
        AbilityInstantMoraleRestoreValue = modifier.abilityInstantMoraleRestoreCount;
        EffectRadius = modifier.leadershipEffectRadius;
    }


    public override void Execute(PersonController characterActor)
    {
        // The ally lookup runs before the CanUseAbility check, so it happens even when nothing is
        // applied.
        System.Collections.Generic.List<Character> allies = CharacterManager.instance.GetNearestAllyInRange(characterActor.Model, EffectRadius);

        // Each ally's morale becomes its current morale plus the stored amount. Afterwards the
        // active flag is cleared, and an empty ally list still clears it.
        if (CanUseAbility)
        {
            for (int i = 0; i < allies.Count; i++)
            {
                allies[i].SetMorale(allies[i].Morale + AbilityInstantMoraleRestoreValue);
            }
            isAbilityActive = false;
        }
    }
}
