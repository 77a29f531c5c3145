/*
 * Active rifle ability that stores a damage boost coefficient for each level. Using it swaps the
 * global action and selection visitors for ones built for this ability. It is allowed only when
 * the character's ranged weapon is a rifle, and its info lists show the damage bonus along with a
 * fixed full crit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RifleAbility : BaseAbility<RifleSkillLevelModifiers>
{
    public RifleAbility()
    {
    }

    public float AbilityDamageBoostCoefficient { get; private set; }

    protected override void OnUseAbility()
    {
        // Clears the active flag before the base handling, so the ability does not stay active
        // after one use.
        isAbilityActive = false;
        base.OnUseAbility();
    }

    protected override void InternalUpdateAbility(RifleSkillLevelModifiers modifier)
    {
        AbilityDamageBoostCoefficient = modifier.abilityDamageBoostCoefficient;
    }

    public override EAbilityType AbilityType
    {
        get { return EAbilityType.ActiveAbility; }
    }

    public override bool IsAllowed(Character character)
    {
        return character.RangedWeapon != null && character.RangedWeapon.WeaponType == EWeaponType.Rifle;
    }

    public override string GetRequirementString()
    {
        return "Rifle";
    }

    public override void Execute(PersonController characterActor)
    {
        IActionVisitor newVisitor = ActionVisitorProvider.GetActionVisitor(characterActor, this);

        // Calling again while this ability's visitor is already installed changes nothing.
        if (ActionVisitorHolder.ActionVisitor != newVisitor)
        {
            IsAbilityEnabled = true;
            ActionVisitorHolder.SetActionVisitor(newVisitor);
            SelectionVisitorHolder.SetSelectionVisitor(SelectionVisitorProvider.GetSelectionVisitor(characterActor, this));
        }
    }

    public override void Cancel()
    {
        // Both holders go back to their defaults, undoing what Execute installed.
        IsAbilityEnabled = false;
        ActionVisitorHolder.ResetToDefault();
        SelectionVisitorHolder.ResetToDefault();
    }

    protected override List<ItemInfo> GetInfoInternal(RifleSkillLevelModifiers modifier)
    {
        List<ItemInfo> result = new List<ItemInfo>();

        // Shown only as a bonus above 1; e.g. 1.25 is written as + the percent of 0.25.
        if (modifier.abilityDamageBoostCoefficient > 1f)
        {
            result.Add(new ItemInfo("DAMAGE".Localize(ELCategory.Person), ("+" + UIHelper.PercentToString(modifier.abilityDamageBoostCoefficient - 1f)).SetColor(captionColor), ItemInfo.Type.Basic));
        }

        // The crit line is added at every level.
        result.Add(new ItemInfo("CRIT".Localize(ELCategory.Person), "100%".SetColor(captionColor), ItemInfo.Type.Basic));

        return result;
    }

    protected override List<ItemInfo> CompareInternal(RifleSkillLevelModifiers lhs, RifleSkillLevelModifiers rhs, bool forceEquals = false) 
    {
        List<ItemInfo> result = new List<ItemInfo>();

        float amplifier                 = rhs.abilityDamageBoostCoefficient - lhs.abilityDamageBoostCoefficient;
        bool damageAmplifierNotEquals   = MathHelper.AreFloatsNotEqual(amplifier, 0);
        // forceEquals adds the line even when both levels match, in which case the bracketed
        // difference is left out.
        if (damageAmplifierNotEquals || forceEquals)
        {
            // Only a positive difference gets a + here. Example: lhs 1.1 and rhs 1.25 give an
            // amplifier of 0.15, a value of + the percent of 0.25, and a bracket of + the percent
            // of 0.15.
            string additionalString = amplifier > 0 ? "+" : string.Empty;
            result.Add(new ItemInfo("DAMAGE".Localize(ELCategory.Person), ("+" + UIHelper.PercentToString(rhs.abilityDamageBoostCoefficient - 1f)).SetColor(captionColor), damageAmplifierNotEquals ? ("(" + additionalString + UIHelper.PercentToString(amplifier) + ")").SetColor(skillPositive) : string.Empty));
        }

        return result;
    }
}
