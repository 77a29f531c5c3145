/// <summary>
/// Active healing skill that stores the level's instant HP restore amount. Execute installs this
/// ability's action and selection visitors, and Cancel restores the defaults. The info panel lists
/// the heal in HP, for one level or as the change between two levels.
/// </summary>
public class HealAbility : BaseAbility<HealSkillLevelModifier>
{
    protected override void OnUseAbility()
    {
        // The active flag is cleared before the base handler runs, so the base logic sees the
        // ability as inactive.
        isAbilityActive = false;
        base.OnUseAbility();
    }

    protected override void InternalUpdateAbility(HealSkillLevelModifier modifier)
    {
        AbilityInstantRestoreHPAmount = modifier.instantRestoreHp;
    }

    public override EAbilityType AbilityType
    {
        get
        {
            return EAbilityType.ActiveAbility;
        }
    }

    public float AbilityInstantRestoreHPAmount { get; private set; }

    protected override System.Collections.Generic.List<ItemInfo> GetInfoInternal(HealSkillLevelModifier modifier)
    {
        System.Collections.Generic.List<ItemInfo> storeInfo = new System.Collections.Generic.List<ItemInfo>();
        // A restore amount of 0 or less produces no row at all.
        if (modifier.instantRestoreHp > 0f)
        {
            storeInfo.Add(new ItemInfo("INSTANT HEAL".Localize(ELCategory.Person), (modifier.instantRestoreHp + " " + "HP".Localize()).SetColor(captionColor)));
        }
        return storeInfo;
    }

    protected override System.Collections.Generic.List<ItemInfo> CompareInternal(HealSkillLevelModifier lhs, HealSkillLevelModifier rhs, bool forceEquals = false)
    {
        System.Collections.Generic.List<ItemInfo> storeInfo = new System.Collections.Generic.List<ItemInfo>();

        // The difference is rhs minus lhs. Going from 50 to 80 HP shows the value "80 HP" and the
        // change "(+30 HP)". A drop gets no added sign.
        float healValue = rhs.instantRestoreHp - lhs.instantRestoreHp;
        bool healValueNotEquals = MathHelper.AreFloatsNotEqual(healValue, 0f);
        if (healValueNotEquals || forceEquals)
        {
            string sign = healValue > 0 ? "+" : string.Empty;
            storeInfo.Add(new ItemInfo("INSTANT HEAL".Localize(ELCategory.Person), (rhs.instantRestoreHp + " " + "HP".Localize()).SetColor(captionColor), healValueNotEquals ? ("(" + sign + healValue + " " + "HP".Localize() + ")").SetColor(skillPositive) : string.Empty));
        }

        return storeInfo;
    }


    /// <summary>
    /// The visitors are swapped only when the provider returns a visitor other than the held one,
    /// so repeated calls leave state as it is.
    /// </summary>
    public override void Execute(PersonController characterActor)
    {
        IActionVisitor actionVisitor = ActionVisitorProvider.GetActionVisitor(characterActor, this);

        if (ActionVisitorHolder.ActionVisitor != actionVisitor)
        {
            IsAbilityEnabled = true;

            ActionVisitorHolder.SetActionVisitor(actionVisitor);
            SelectionVisitorHolder.SetSelectionVisitor(SelectionVisitorProvider.GetSelectionVisitor(characterActor, this));
        }
    }

    /// <summary>
    /// Disables the ability and resets both visitor holders to their defaults.
    /// </summary>
    public override void Cancel()
    {
        IsAbilityEnabled = false;
        ActionVisitorHolder.ResetToDefault();
        SelectionVisitorHolder.ResetToDefault();
    }
}
