/*
 * Passive turret ability that copies a per-level reload time coefficient and lists it as a
 * percent, either on its own or as the change between two levels.
 */
using System.Collections.Generic;

public class TurretAbility : BaseAbility<TurretWeaponSkillLevelModifier>
{
    public TurretAbility()
    {
    }

    public float AbilityReduceReloadTimeCoefficient { get; private set; }

    protected override void InternalUpdateAbility(TurretWeaponSkillLevelModifier modifier)
    {
        AbilityReduceReloadTimeCoefficient = modifier.abilityReduceReloadTimeCoefficient;
    }

    public override EAbilityType AbilityType
    {
        get { return EAbilityType.PassiveAbility; }
    }

    protected override List<ItemInfo> GetInfoInternal(TurretWeaponSkillLevelModifier modifier)
    {
        List<ItemInfo> result = new List<ItemInfo>();

        // Only coefficients above 1 are listed, and the whole coefficient is formatted rather than
        // the part above 1, so 1.3 shows as + the percent of 1.3.
        if (modifier.abilityReduceReloadTimeCoefficient > 1f)
        {
            result.Add(new ItemInfo("TURRET RELOAD SPEED".Localize(ELCategory.Person), ("+" + UIHelper.PercentToString(modifier.abilityReduceReloadTimeCoefficient)).SetColor(captionColor), ItemInfo.Type.Basic));
        }

        return result;
    }

    protected override List<ItemInfo> CompareInternal(TurretWeaponSkillLevelModifier lhs, TurretWeaponSkillLevelModifier rhs, bool forceEquals = false) 
    {
        List<ItemInfo> result = new List<ItemInfo>();

        float amplifier                 = rhs.abilityReduceReloadTimeCoefficient - lhs.abilityReduceReloadTimeCoefficient;
        bool damageAmplifierNotEquals   = MathHelper.AreFloatsNotEqual(amplifier, 0);
        // The comparison has no above-1 check; it appears when the two levels differ or
        // forceEquals is set, and the bracketed difference appears only when they differ.
        if (damageAmplifierNotEquals || forceEquals)
        {
            string additionalString = amplifier > 0 ? "+" : string.Empty;
            result.Add(new ItemInfo("TURRET RELOAD SPEED".Localize(ELCategory.Person), ("+" + UIHelper.PercentToString(rhs.abilityReduceReloadTimeCoefficient)).SetColor(captionColor), damageAmplifierNotEquals ? ("(" + additionalString + UIHelper.PercentToString(amplifier) + ")").SetColor(skillPositive) : string.Empty));
        }

        return result;
    }
}
