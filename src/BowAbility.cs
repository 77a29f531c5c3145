/// <summary>
/// Bow skill for a character whose ranged weapon is a bow. Each level's modifier is copied into
/// poison-damage and target-slowdown properties. Execute installs this ability's action and
/// selection visitors, and Cancel puts the defaults back. The same modifiers feed the info panel:
/// GetAbilityInfo lists poison, slowdown and reload rows for one level, and CompareAbilityInfo
/// lists how those values change from level lhs to level rhs.
/// </summary>
public class BowAbility : BaseAbility<BowSkillLevelModifiers>
{
    /// <summary>
    /// Copies the level's poison amplifier and speed coefficient into the public properties. Until
    /// this runs, both read as 0, the float default.
    /// </summary>
    protected override void InternalUpdateAbility(BowSkillLevelModifiers modifier)
    {
        AbilityPoisonDamageAmplifier = modifier.abilityPoisonDamageAmplifier;
        AbilityTargetSpeedReductionCoefficient = modifier.abilityTargetSpeedReductionCoefficient;
    }

    protected override void OnUseAbility()
    {
        // The active flag is cleared before the base handler runs, so the base logic runs with the
        // ability already marked inactive.
        isAbilityActive = false;
        base.OnUseAbility();
    }

    public override EAbilityType AbilityType
    {
        get
        {
            return EAbilityType.ActiveAbility;
        }
    }

    public float AbilityPoisonDamageAmplifier { get; private set; }

    public float AbilityTargetSpeedReductionCoefficient { get; private set; }

    public override bool IsAllowed(Character character)
    {
        // A character with no ranged weapon, or with a ranged weapon that is not a bow, is
        // refused.
        return character.RangedWeapon != null && character.RangedWeapon.WeaponType == EWeaponType.Bow;
    }

    public override string GetRequirementString()
    {
        return "Bow";
    }

    private const string PoisonDamageString = "POISON DAMAGE";

    private const string PoisonDurationString = "POISON DURATION";

    private const string TargetSlowDownString = "SLOWDOWN Target";

    /// <summary>
    /// Visitors are installed only when the provider's visitor differs from the one already held,
    /// so a second Execute in a row changes nothing. The ability is marked enabled before the
    /// visitors are swapped in.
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
    /// Reverses Execute: it disables the ability and resets both visitor holders to their defaults,
    /// whether or not this ability's visitor was the one installed.
    /// </summary>
    public override void Cancel()
    {
        IsAbilityEnabled = false;
        ActionVisitorHolder.ResetToDefault();
        SelectionVisitorHolder.ResetToDefault();
    }

    public override System.Collections.Generic.List<ItemInfo> GetAbilityInfo(BowSkillLevelModifiers modifier)
    {
        System.Collections.Generic.List<ItemInfo> storeInfo = new System.Collections.Generic.List<ItemInfo>();

        storeInfo.AddRange(GetInfoInternal(modifier));
        // The reload time is cast to int before it is divided by ReloadModifier, so 12.7 becomes
        // 12. The reload row always comes after the rows from GetInfoInternal.
        string reloadTimeToString = UIHelper.TimeToStringAdv((int)modifier.abilityReloadTime / ReloadModifier, true, default(UnityEngine.Color));
        storeInfo.Add(new ItemInfo(AbilityReloadTimeString.Localize(), reloadTimeToString.SetColor(captionColor)));

        return storeInfo;
    }

    protected override System.Collections.Generic.List<ItemInfo> GetInfoInternal(BowSkillLevelModifiers modifier)
    {
        System.Collections.Generic.List<ItemInfo> storeInfo = new System.Collections.Generic.List<ItemInfo>();

        // Poison rows appear only for a positive amplifier. The duration row reuses
        // abilityActiveTime, so the poison duration shown equals the ability's active time.
        if (modifier.abilityPoisonDamageAmplifier > 0f)
        {
            storeInfo.Add(new ItemInfo(PoisonDamageString.Localize(ELCategory.Person), (modifier.abilityPoisonDamageAmplifier + " " + "per second".Localize()).SetColor(captionColor)));
            storeInfo.Add(new ItemInfo(PoisonDurationString.Localize(ELCategory.Person), UIHelper.TimeToString(modifier.abilityActiveTime).SetColor(captionColor)));
        }

        // A coefficient of exactly 1 leaves speed unchanged, so no row is added. Otherwise the row
        // shows the share of speed removed: 0.7 gives 1 - 0.7 = 0.3 to PercentToString.
        if (MathHelper.AreFloatsNotEqual(modifier.abilityTargetSpeedReductionCoefficient, 1f))
        {
            storeInfo.Add(new ItemInfo(TargetSlowDownString.Localize(ELCategory.Person), UIHelper.PercentToString(1f - modifier.abilityTargetSpeedReductionCoefficient, true).SetColor(captionColor)));
        }

        return storeInfo;
    }

    public override System.Collections.Generic.List<ItemInfo> CompareAbilityInfo(BowSkillLevelModifiers lhs, BowSkillLevelModifiers rhs, bool forceEquals = false)
    {
        System.Collections.Generic.List<ItemInfo> storeInfo = new System.Collections.Generic.List<ItemInfo>();

        storeInfo.AddRange(CompareInternal(lhs, rhs, forceEquals));

        // A positive difference means rhs lasts longer. With forceEquals the row appears even for
        // equal levels, with an empty bracket text. A negative difference gets no added "+".
        float duration = rhs.abilityActiveTime - lhs.abilityActiveTime;
        bool durationNotEquals = MathHelper.AreFloatsNotEqual(duration, 0f);
        if (durationNotEquals || forceEquals)
        {
            string sign = duration > 0 ? "+" : string.Empty;

            string abilityActiveTime = UIHelper.TimeToStringAdv((int)rhs.abilityActiveTime, true, default(UnityEngine.Color));
            storeInfo.Add(new ItemInfo(PoisonDurationString.Localize(), abilityActiveTime.SetColor(captionColor), durationNotEquals ? ("(" + sign + UIHelper.TimeToStringAdv(duration, true, default(UnityEngine.Color)) + ")").SetColor(skillPositive) : string.Empty));
        }

        // The reload row follows the duration pattern. Its shown value is truncated and divided by
        // ReloadModifier, as in GetAbilityInfo.
        float reloadTime = rhs.abilityReloadTime - lhs.abilityReloadTime;
        bool reloadTimeNotEquals = MathHelper.AreFloatsNotEqual(reloadTime, 0f);
        if (reloadTimeNotEquals || forceEquals)
        {
            string reloadTimeToString = UIHelper.TimeToStringAdv((int)rhs.abilityReloadTime / ReloadModifier, true, default(UnityEngine.Color));
            string sign = reloadTime > 0 ? "+" : string.Empty;
            storeInfo.Add(new ItemInfo(AbilityReloadTimeString.Localize(), reloadTimeToString.SetColor(captionColor), reloadTimeNotEquals ? ("(" + sign + UIHelper.TimeToStringAdv(reloadTime, true, default(UnityEngine.Color)) + ")").SetColor(skillPositive) : string.Empty));
        }

        return storeInfo;
    }

    protected override System.Collections.Generic.List<ItemInfo> CompareInternal(BowSkillLevelModifiers lhs, BowSkillLevelModifiers rhs, bool forceEquals = false)
    {
        System.Collections.Generic.List<ItemInfo> storeInfo = new System.Collections.Generic.List<ItemInfo>();

        // The difference is rhs minus lhs: an amplifier going from 2 to 3 gives 1, shown as "(+1)"
        // next to the new value.
        float poisonAmplifier = rhs.abilityPoisonDamageAmplifier - lhs.abilityPoisonDamageAmplifier;
        bool poisonAmplifierNotEquals = MathHelper.AreFloatsNotEqual(poisonAmplifier, 0f);
        if (poisonAmplifierNotEquals || forceEquals)
        {
            string poisonSign = poisonAmplifier > 0 ? "+" : string.Empty;
            storeInfo.Add(new ItemInfo(PoisonDamageString.Localize(ELCategory.Person), (rhs.abilityPoisonDamageAmplifier + " " + "per second".Localize()).SetColor(captionColor), poisonAmplifierNotEquals ? ("(" + poisonSign + poisonAmplifier + ")").SetColor(skillPositive) : string.Empty));
        }

        // The subtraction is reversed here because a smaller coefficient means a stronger
        // slowdown. Going from 0.8 to 0.7 gives +0.1 in the bracket, while the main value is built
        // from 1 - 0.7 = 0.3.
        float speedAmplifier = lhs.abilityTargetSpeedReductionCoefficient - rhs.abilityTargetSpeedReductionCoefficient;
        bool speedAmplifierNotEquals = MathHelper.AreFloatsNotEqual(speedAmplifier, 0f);
        if (speedAmplifierNotEquals || forceEquals)
        {
            string speedSign = speedAmplifier > 0 ? "+" : string.Empty;
            storeInfo.Add(new ItemInfo(TargetSlowDownString.Localize(ELCategory.Person), UIHelper.PercentToString(1f - rhs.abilityTargetSpeedReductionCoefficient, true).SetColor(captionColor), speedAmplifierNotEquals ? ("(" + speedSign + UIHelper.PercentToString(speedAmplifier, true) + ")").SetColor(skillPositive) : string.Empty));
        }

        return storeInfo;
    }
}
