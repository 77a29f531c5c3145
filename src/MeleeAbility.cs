/// <summary>
/// Active melee skill that stores the level's extra damage and stun time. Execute installs this
/// ability's action and selection visitors, and Cancel restores the defaults. The info panel shows
/// the extra damage and the target stun time, either for one level or as the change from level lhs
/// to level rhs.
/// </summary>
public class MeleeAbility : BaseAbility<MeleeSkillLevelModifier>
{
    protected override void OnUseAbility()
    {
        // The active flag is cleared before the base handler runs.
        isAbilityActive = false;

        base.OnUseAbility();
    }

    protected override void InternalUpdateAbility(MeleeSkillLevelModifier modifier)
    {
        // Both values stay 0 until this first runs.
        AbilityDamageAmplifier = modifier.abilityAdditionalDamageAmplifier;
        AbilityStunEffectTime = modifier.abilityStunEffectTime;
    }

    public override EAbilityType AbilityType
    {
        get
        {
            return EAbilityType.ActiveAbility;
        }
    }

    public float AbilityDamageAmplifier { get; private set; }

    public float AbilityStunEffectTime { get; private set; }

    public override void Execute(PersonController characterActor)
    {
        IActionVisitor actionVisitor = ActionVisitorProvider.GetActionVisitor(characterActor, this);

        // The ability is enabled and the visitors are swapped only if the provider's visitor is
        // not already held, so repeated calls are no-ops.
        if (ActionVisitorHolder.ActionVisitor != actionVisitor)
        {
            IsAbilityEnabled = true;

            ActionVisitorHolder.SetActionVisitor(actionVisitor);
            SelectionVisitorHolder.SetSelectionVisitor(SelectionVisitorProvider.GetSelectionVisitor(characterActor, this));
        }
    }

    public override void Cancel()
    {
        // Disables the ability and resets both holders, whichever visitor was installed.
        IsAbilityEnabled = false;
        ActionVisitorHolder.ResetToDefault();
        SelectionVisitorHolder.ResetToDefault();
    }

    protected override System.Collections.Generic.List<ItemInfo> GetInfoInternal(MeleeSkillLevelModifier modifier)
    {
        System.Collections.Generic.List<ItemInfo> storeInfo = new System.Collections.Generic.List<ItemInfo>();
        // The damage row needs a positive amplifier and uses the default float-to-string format.
        if (modifier.abilityAdditionalDamageAmplifier > 0f)
        {
            storeInfo.Add(new ItemInfo("ADDITIONAL DAMAGE".Localize(ELCategory.Person), modifier.abilityAdditionalDamageAmplifier.ToString().SetColor(captionColor)));
        }

        // The stun row is added unconditionally, so it also appears for a stun time of 0.
        storeInfo.Add(new ItemInfo("TARGET STUN TIME".Localize(ELCategory.Person), UIHelper.TimeToString(modifier.abilityStunEffectTime).SetColor(captionColor)));

        return storeInfo;
    }

    protected override System.Collections.Generic.List<ItemInfo> CompareInternal(MeleeSkillLevelModifier lhs, MeleeSkillLevelModifier rhs, bool forceEquals = false)
    {
        System.Collections.Generic.List<ItemInfo> storeInfo = new System.Collections.Generic.List<ItemInfo>();

        // The difference is rhs minus lhs: damage going from 5 to 8 shows "8" and "(+3)".
        float damage = rhs.abilityAdditionalDamageAmplifier - lhs.abilityAdditionalDamageAmplifier;
        bool damageNotEquals = MathHelper.AreFloatsNotEqual(damage, 0f);
        if (damageNotEquals || forceEquals)
        {
            string sign = damage > 0 ? "+" : string.Empty;
            storeInfo.Add(new ItemInfo("ADDITIONAL DAMAGE".Localize(ELCategory.Person), rhs.abilityAdditionalDamageAmplifier.ToString().SetColor(captionColor), damageNotEquals ? ("(" + sign + damage + ")").SetColor(skillPositive) : string.Empty));
        }

        // A stun time going from 1.5 to 2 gives 0.5, formatted with TimeToString inside the
        // bracket. forceEquals keeps the row for equal levels with no bracket text.
        float stunTime = rhs.abilityStunEffectTime - lhs.abilityStunEffectTime;
        bool stunTimeNotEquals = MathHelper.AreFloatsNotEqual(stunTime, 0f);
        if (stunTimeNotEquals || forceEquals)
        {
            string sign = stunTime > 0 ? "+" : string.Empty;
            storeInfo.Add(new ItemInfo("TARGET STUN TIME".Localize(ELCategory.Person), UIHelper.TimeToString(rhs.abilityStunEffectTime).SetColor(captionColor), stunTimeNotEquals ? ("(" + sign + UIHelper.TimeToString(stunTime) + ")").SetColor(skillPositive) : string.Empty));
        }

        return storeInfo;
    }
}
