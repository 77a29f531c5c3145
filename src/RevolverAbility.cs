/// <summary>
/// Revolver boost skill for a character whose ranged weapon is a revolver. It stores the level's
/// range, damage coefficient and critical-chance bonus in public properties. The info panel lists
/// each bonus that is present for one level, and lists how each changes from level lhs to level
/// rhs.
/// </summary>
public class RevolverAbility : BaseAbility<RevolverSkillLevelModifier>
{
    protected override void InternalUpdateAbility(RevolverSkillLevelModifier modifier)
    {
        // Copies the three modifier values. All three read 0 before the first call.
        AbilityRangeDistanceAmplifier = modifier.abilityRangeDistanceAmplifier;
        AbilityDamageCoefficient = modifier.abilityDamageCoefficienf;
        AbilityCriticalChanceAmplifier = modifier.abilityCriticalChanceAmplifier;
    }

    public override EAbilityType AbilityType
    {
        get
        {
            return EAbilityType.BoostAbility;
        }
    }

    public float AbilityRangeDistanceAmplifier { get; private set; }

    public float AbilityDamageCoefficient { get; private set; }

    public float AbilityCriticalChanceAmplifier { get; private set; }

    public override bool IsAllowed(Character character)
    {
        // No ranged weapon, or one that is not a revolver, means the ability is not allowed.
        return character.RangedWeapon != null && character.RangedWeapon.WeaponType == EWeaponType.Revolver;
    }

    public override string GetRequirementString()
    {
        return "Revolver";
    }

    protected override System.Collections.Generic.List<ItemInfo> GetInfoInternal(RevolverSkillLevelModifier modifier)
    {
        System.Collections.Generic.List<ItemInfo> storeInfo = new System.Collections.Generic.List<ItemInfo>();

        // Range is an additive distance, shown only when positive, with a "+" in front of
        // DistanceToString.
        if (modifier.abilityRangeDistanceAmplifier > 0f)
        {
            storeInfo.Add(new ItemInfo("RANGE".Localize(ELCategory.Person), ("+" + UIHelper.DistanceToString(modifier.abilityRangeDistanceAmplifier)).SetColor(captionColor)));
        }

        // The damage row appears only when the coefficient is above 1, and the part above 1
        // is printed as a percentage.
        if (modifier.abilityDamageCoefficienf > 1f)
        {
            storeInfo.Add(new ItemInfo("DAMAGE".Localize(ELCategory.Person), ("+" + UIHelper.PercentToString(modifier.abilityDamageCoefficienf - 1f, true)).SetColor(captionColor)));
        }

        if (modifier.abilityCriticalChanceAmplifier > 0f)
        {
            // The crit text reads the modifier argument, so it shows the requested level.
            storeInfo.Add(new ItemInfo("CRIT".Localize(ELCategory.Person), ("+" + UIHelper.PercentToString(modifier.abilityCriticalChanceAmplifier, true)).SetColor(captionColor)));
        }

        return storeInfo;
    }

    protected override System.Collections.Generic.List<ItemInfo> CompareInternal(RevolverSkillLevelModifier lhs, RevolverSkillLevelModifier rhs, bool forceEquals = false)
    {
        System.Collections.Generic.List<ItemInfo> storeInfo = new System.Collections.Generic.List<ItemInfo>();

        float distance = rhs.abilityRangeDistanceAmplifier - lhs.abilityRangeDistanceAmplifier;
        // The outer check tests rhs's own range, not the difference, so a level with no range
        // bonus shows no range row. For example, lhs 2 and rhs 0 give no row even though the value
        // dropped. Inside, the usual difference-or-forceEquals rule applies.
        bool distanceNotEquals = MathHelper.AreFloatsNotEqual(rhs.abilityRangeDistanceAmplifier, 0f);
        bool distanceDeltaNotEquals = MathHelper.AreFloatsNotEqual(distance, 0f);
        if (distanceNotEquals)
        {
            if (distanceDeltaNotEquals || forceEquals)
            {
                string sign = distance > 0 ? "+" : string.Empty;
                storeInfo.Add(new ItemInfo("RANGE".Localize(ELCategory.Person), ("+" + UIHelper.DistanceToString(rhs.abilityRangeDistanceAmplifier)).SetColor(captionColor), distanceDeltaNotEquals ? ("(" + sign + UIHelper.DistanceToString(distance) + ")").SetColor(skillPositive) : string.Empty));
            }
        }

        // The main value is the part of rhs above 1, while the bracket shows the raw difference.
        // For 1.1 to 1.25, the value comes from 0.25 and the change from 0.15.
        float damage = rhs.abilityDamageCoefficienf - lhs.abilityDamageCoefficienf;
        bool damageNotEquals = MathHelper.AreFloatsNotEqual(damage, 0f);
        if (damageNotEquals || forceEquals)
        {
            string sign = damage > 0 ? "+" : string.Empty;
            storeInfo.Add(new ItemInfo("DAMAGE".Localize(ELCategory.Person), ("+" + UIHelper.PercentToString(rhs.abilityDamageCoefficienf - 1f, true)).SetColor(captionColor), damageNotEquals ? ("(" + sign + UIHelper.PercentToString(damage, true) + ")").SetColor(skillPositive) : string.Empty));
        }

        // The crit chance is already a fraction, so it goes to PercentToString as is. For 0.05 to
        // 0.1, the value comes from 0.1 and the change from 0.05.
        float crit = rhs.abilityCriticalChanceAmplifier - lhs.abilityCriticalChanceAmplifier;
        bool critNotEquals = MathHelper.AreFloatsNotEqual(crit, 0f);
        if (critNotEquals || forceEquals)
        {
            string sign = crit > 0 ? "+" : string.Empty;
            storeInfo.Add(new ItemInfo("CRIT".Localize(ELCategory.Person), ("+" + UIHelper.PercentToString(rhs.abilityCriticalChanceAmplifier, true)).SetColor(captionColor), critNotEquals ? ("(" + sign + UIHelper.PercentToString(crit, true) + ")").SetColor(skillPositive) : string.Empty));
        }

        return storeInfo;
    }
}
