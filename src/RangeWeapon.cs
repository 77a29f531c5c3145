/*
 * Turns a ranged weapon's base stats plus its owner's skill, perks and intellect into a projectile
 * init context, and uses that context both to fire and to build stat rows for the UI. InternalShot
 * builds the context, applies booster, projectile and ability modifiers, then inserts the
 * projectile. GetItemInfoInternal and Compare read the same context to fill rows of total, base
 * and owner or difference values. Subclasses choose the applicable skill by overriding
 * GetWeaponSkill. Compare borrows the other weapon's SkillsProvider and restores it before
 * returning.
 */
using Damage.ProjectileBlocks;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public abstract class RangeWeapon : Weapon
{
    /// <summary>
    /// These untranslated keys are passed through Localize with the tooltip category to caption
    /// each stat row, both in the per-weapon rows and in Compare.
    /// </summary>
    protected const string WeaponDamageTooltipString = "Weapon damage";
    protected const string ShotTimeTooltipString = "Weapon shooting time";
    protected const string MaxRangeTooltipString = "Bullet max range";
    protected const string BulletsAmountTooltipString = "Bullets amount in cage";
    protected const string WeaponReloadTooltipString = "Weapon reload time";
    protected const string WeaponAccuracyTooltipString = "Accuracy of firing";
    protected const string CriticalChanceTooltipString = "Weapon critical hit chance";
    /// <summary>
    /// Base range plus the perk bonus is capped at 50 when there is no skill, otherwise it also
    /// gets the skill's bonus and the skill's own cap. For example, base 30 with perk 5 gives
    /// min(35, 50) = 35, and with a skill adding 10 and allowing 40 it gives min(45, 40) = 40.
    /// </summary>
    public override float MaxDistance
    {
        get
        {
            // With no owner the perk bonus is 0, and GetWeaponSkill then gets null.
            float rangeWeaponAdd = SkillsProvider != null ? SkillsProvider.RangeWeaponPerksModifiers.weaponAttackRangeAmplifier : 0;

            IWeaponSkill skill = GetWeaponSkill(SkillsProvider);
            if (skill == null)
                return Mathf.Min(BaseMaxDistance + rangeWeaponAdd, 50f);

            return Mathf.Min(BaseMaxDistance + rangeWeaponAdd + skill.RangeDistanceAmplifier, skill.MaxAllowedShootingRange);
        }
    }

    public override EItemType Type { get { return EItemType.RangeWeapon; } }

    /// <summary>
    /// Adds the damage row, whose total is the context damage of base × skill coefficient + perk
    /// bonus. With drawBase it also shows the base and the signed difference, plus a tooltip that
    /// breaks the difference into its perk and skill parts.
    /// </summary>
    protected virtual void CollectDamage(ProjectileInitContext initContext, ref List<ItemInfo> itemInfo, bool drawBase)
    {
        AdvancedWeaponData data = new AdvancedWeaponData();

        data.totalValue = initContext.Damage.ToString("##0.##");

        if (drawBase)
        {
            data.baseValue = BaseDamage.ToString("###0.##").SetColor(baseColor);

            // For example, base 10 with coefficient 1.2 and perk 3 gives damage 15, so the owner
            // column shows +5, drawn in the positive colour.
            float delta = initContext.Damage - BaseDamage;
            if (delta.IsFloatNotNull())
            {
                string sign = delta > 0f ? "+" : string.Empty;
                StringBuilder builder = new StringBuilder();
                data.skillValue = (sign + delta.ToString("###0.##")).SetColor(delta > 0f ? skillPositive : skillNegative);
                // This dereferences SkillsProvider, which is reached only under drawBase, and
                // GetItemInfoInternal sets drawBase only when SkillsProvider is non-null.
                if (SkillsProvider.RangeWeaponPerksModifiers.weaponDamageAmplifier > 0)
                {
                    builder.AppendLine("FROM PERK".Localize() + ": " + ("+" + SkillsProvider.RangeWeaponPerksModifiers.weaponDamageAmplifier).SetColor(skillPositive));
                }
                
                IWeaponSkill skill = WeaponSkill;
                // The skill part is the damage the coefficient adds over base, for example 1.2 ×
                // 10 − 10 = +2; a coefficient equal to 1 adds no line.
                if (skill != null && skill.DamageCoefficient.AreFloatsNotEqual(1f))
                {
                    builder.AppendLine("FROM SKILL".Localize() + ": " + ("+" + (skill.DamageCoefficient * BaseDamage - BaseDamage).ToString("###0.##")).SetColor(skillPositive));
                }

                // AppendLine ends every entry with Environment.NewLine; removing its length
                // strips the last break so the tooltip has no trailing
                // empty line.
                if (builder.Length > 0)
                    builder.Remove(builder.Length - System.Environment.NewLine.Length, System.Environment.NewLine.Length);
                data.tooltipText = builder.ToString();
            }
        }

        data.captionTooltip = WeaponDamageTooltipString.Localize(ELCategory.Tooltip);

        itemInfo.Add(new ItemInfo("DAMAGE".Localize(), data));
    }

    /// <summary>
    /// Adds the shot-time row: the base shot time divided by the skill's ShootTimeModifier, where a
    /// modifier of 1 (also used without a skill) leaves it unchanged.
    /// </summary>
    protected virtual void CollectShootingTime(ProjectileInitContext initContext, ref List<ItemInfo> itemInfo, bool drawBase)
    {
        AdvancedWeaponData data = new AdvancedWeaponData();

        float offsetmodifier = 1f;
        IWeaponSkill weaponSkill = GetWeaponSkill(SkillsProvider);
        if (weaponSkill != null)
        {
            offsetmodifier = weaponSkill.ShootTimeModifier;
        }

        float baseTimeServer = BaseShotTime;

        // A larger modifier shortens the time, for example 1.0 / 1.25 = 0.8, so the owner column
        // and tooltip show a delta of −0.2.
        float adjustedTime = baseTimeServer / offsetmodifier;
        data.totalValue = adjustedTime.TimeToStringAdv();

        if (drawBase)
        {
            data.baseValue = baseTimeServer.TimeToStringAdv().SetColor(baseColor);
            if (offsetmodifier.AreFloatsNotEqual(1f))
            {
                float delta = (adjustedTime - baseTimeServer);
                data.skillValue = delta.TimeToStringAdv().SetColor(skillPositive);

                data.tooltipText = "FROM SKILL".Localize() + ": " + delta.TimeToStringAdv().SetColor(skillPositive);
            }
        }

        data.captionTooltip = ShotTimeTooltipString.Localize(ELCategory.Tooltip);

        itemInfo.Add(new ItemInfo("SHOOT TIME".Localize(), data));
    }

    /// <summary>
    /// Adds the range row from the context's MaxDistance. The delta against BaseMaxDistance can be
    /// negative when a cap in MaxDistance falls below the base; only positive values get an added
    /// plus sign.
    /// </summary>
    protected virtual void CollectRange(ProjectileInitContext initContext, ref List<ItemInfo> itemInfo, bool drawBase)
    {
        AdvancedWeaponData data = new AdvancedWeaponData();

        data.totalValue = initContext.MaxDistance.DistanceToString();

        if (drawBase)
        {
            data.baseValue = BaseMaxDistance.DistanceToString().SetColor(baseColor);

            float delta = initContext.MaxDistance - BaseMaxDistance;
            if (delta.IsFloatNotNull())
            {
                string sign = delta > 0f ? "+" : string.Empty;
                data.skillValue = (sign + delta.DistanceToString()).SetColor(skillPositive);
            }
        }

        data.captionTooltip = MaxRangeTooltipString.Localize(ELCategory.Tooltip);

        itemInfo.Add(new ItemInfo("RANGE".Localize(), data));
    }

    /// <summary>
    /// The clip size has no skill modifier, so total and base show the same BaseMagazineSize and no
    /// owner column is filled.
    /// </summary>
    protected virtual void CollectClipSize(ProjectileInitContext initContext, ref List<ItemInfo> itemInfo, bool drawBase)
    {
        AdvancedWeaponData data = new AdvancedWeaponData();

        data.totalValue = BaseMagazineSize.ToString();

        if (drawBase)
        {
            data.baseValue = BaseMagazineSize.ToString().SetColor(baseColor);
        }

        data.captionTooltip = BulletsAmountTooltipString.Localize(ELCategory.Tooltip);

        itemInfo.Add(new ItemInfo("CLIP SIZE".Localize(), data));
    }

    /// <summary>
    /// Adds the reload row: BaseReloadTime divided by the owner's reload coefficient, or by 1
    /// without an owner.
    /// </summary>
    protected virtual void CollectReload(ProjectileInitContext initContext, ref List<ItemInfo> itemInfo, bool drawBase)
    {
        AdvancedWeaponData data = new AdvancedWeaponData();

        // For example, a reload of 2 with coefficient 1.25 gives 1.6, a delta of −0.4.
        float offset = BaseReloadTime / (SkillsProvider == null ? 1f : SkillsProvider.WeaponReloadTimeCoefficient);

        data.totalValue = offset.TimeToStringAdv();

        if (drawBase)
        {
            data.baseValue = BaseReloadTime.TimeToStringAdv().SetColor(baseColor);

            float delta = offset - BaseReloadTime;

            if (delta.IsFloatNotNull())
            {
                string sign = delta > 0f ? "+" : string.Empty;
                string value = sign + delta.TimeToStringAdv();
                // A shorter reload is the better outcome, so a negative delta takes the positive
                // colour and a positive delta the negative one.
                string valueContainer = value.SetColor(delta < 0f ? skillPositive : skillNegative);
                data.skillValue = valueContainer;

                data.tooltipText = "FROM AGILITY".Localize() + ": " + valueContainer;
            }
        }

        data.captionTooltip = WeaponReloadTooltipString.Localize(ELCategory.Tooltip);

        itemInfo.Add(new ItemInfo("RELOAD".Localize(), data));
    }

    /// <summary>
    /// Adds the accuracy row as a hit chance for this weapon's DispersionSector. The context
    /// accuracy is compared with an accuracy of 0, which serves as the base value.
    /// </summary>
    protected virtual void CollectAccuracy(ProjectileInitContext initContext, ref List<ItemInfo> itemInfo, bool drawBase)
    {
        AdvancedWeaponData data = new AdvancedWeaponData();

        float current = MathHelper.GetHitChanceUI(DispersionSector, initContext.Accuracy);
        float baseValue = MathHelper.GetHitChanceUI(DispersionSector, 0f);

        data.totalValue = current.PercentToStringFormat("##0.##");

        if (drawBase)
        {
            float delta = current - baseValue;

            data.baseValue = baseValue.PercentToStringFormat("##0.##").SetColor(baseColor);
            // The tooltip is reset to empty so the appended skill line is the only text, and it
            // stays empty when the delta is zero.
            data.tooltipText = string.Empty;

            if (!delta.IsFloatNull())
            {
                string sign = delta > 0 ? "+" : string.Empty;
                string colorizedText = (sign + delta.PercentToStringFormat("##0.##"));

                // The colour follows the sign of the skill's accuracy amplifier, not the sign of
                // delta.
                data.skillValue = initContext.Accuracy > 0 ? colorizedText.SetColor(skillPositive) : colorizedText.SetColor(skillNegative);

                data.tooltipText += "FROM SKILL".Localize() + ": " + data.skillValue;
            }
        }

        data.captionTooltip = WeaponAccuracyTooltipString.Localize(ELCategory.Tooltip);

        itemInfo.Add(new ItemInfo("ACCURACY".Localize(), data));
    }

    /// <summary>
    /// Adds the critical-chance row from the clamped context value. The tooltip breaks the change
    /// from base into the perk, intellect and skill parts, listing each only when it is non-zero.
    /// </summary>
    protected virtual void CollectCriticalChance(ProjectileInitContext initContext, ref List<ItemInfo> itemInfo, bool drawBase)
    {
        AdvancedWeaponData data = new AdvancedWeaponData();


        data.totalValue = initContext.CriticalDamageChance.PercentToStringFormat("##0.##");

        if (drawBase)
        {

            data.baseValue = BaseProjectileCriticalChance.PercentToStringFormat("##0.##").SetColor(baseColor);

            // The delta is taken after the Clamp01 in GetProjectileInitContext, so it can be
            // smaller than the sum of the listed parts when the total hits 1.
            float delta = initContext.CriticalDamageChance - BaseProjectileCriticalChance;
            if (delta.AreFloatsNotEqual(0f))
            {
                string sign = delta > 0f ? "+" : string.Empty;
                StringBuilder builder = new StringBuilder();
                data.skillValue = (sign + delta.PercentToStringFormat("##0.##")).SetColor(delta > 0f ? skillPositive : skillNegative);
                if (SkillsProvider.RangeWeaponPerksModifiers.weaponCriticalDamageChanceAmplifier.AreFloatsNotEqual(0f))
                {
                    builder.AppendLine("FROM PERK".Localize() + ": " + ("+" + SkillsProvider.RangeWeaponPerksModifiers.weaponCriticalDamageChanceAmplifier.PercentToStringFormat("##0.##")).SetColor(skillPositive));
                }
                if (SkillsProvider.IntellectCriticalChanceAmplifier.AreFloatsNotEqual(0f))
                {
                    string intellectColor = SkillsProvider.IntellectCriticalChanceAmplifier > 0f ? "+" : string.Empty;
                    builder.AppendLine("FROM INTELLECT".Localize() + ": " + (intellectColor + SkillsProvider.IntellectCriticalChanceAmplifier.PercentToStringFormat("##0.##")).SetColor(SkillsProvider.IntellectCriticalChanceAmplifier > 0f ? skillPositive : skillNegative));
                }

                IWeaponSkill skill = GetWeaponSkill(SkillsProvider);
                if (skill.CriticalDamageChanceAmplifier.AreFloatsNotEqual(0f))
                {
                    builder.AppendLine("FROM SKILL".Localize() + ": " + ("+" + skill.CriticalDamageChanceAmplifier.PercentToStringFormat("##0.##")).SetColor(skillPositive));
                }

                if (builder.Length > 0)
                    builder.Remove(builder.Length - System.Environment.NewLine.Length, System.Environment.NewLine.Length);
                data.tooltipText = builder.ToString();
            }
        }

        data.captionTooltip = CriticalChanceTooltipString.Localize(ELCategory.Tooltip);

        itemInfo.Add(new ItemInfo("CRITICAL CHANCE".Localize(), data));
    }

    /// <summary>
    /// Builds a fresh context per call, starting from the base stats and an accuracy of 0. With an
    /// owner, damage becomes base × skill coefficient + perk bonus, and accuracy becomes the
    /// skill's amplifier.
    /// </summary>
    public override ProjectileInitContext GetProjectileInitContext()
    {
        ProjectileInitContext initContext = new ProjectileInitContext(ProjectileContext);
        initContext.Damage = BaseDamage;
        initContext.MaxDistance = MaxDistance;
        initContext.Accuracy = 0f;
        initContext.ParentId = ParentId;
        initContext.CriticalDamageChance = BaseProjectileCriticalChance;
        if (SkillsProvider != null)
        {
            IWeaponSkill skill = GetWeaponSkill(SkillsProvider);

            initContext.Damage = BaseDamage * skill.DamageCoefficient + SkillsProvider.RangeWeaponPerksModifiers.weaponDamageAmplifier;
            // The four chance sources are summed and clamped to 0..1, for example 0.1 + 0.05 +
            // 0.02 + 0.03 = 0.2, while 0.95 + 0.1 would be held at 1.
            initContext.CriticalDamageChance = Mathf.Clamp01(BaseProjectileCriticalChance + skill.CriticalDamageChanceAmplifier + SkillsProvider.IntellectCriticalChanceAmplifier + SkillsProvider.RangeWeaponPerksModifiers.weaponCriticalDamageChanceAmplifier);
            initContext.Accuracy = skill.ShootingAccuracyAmplifier;
        }
        return initContext;
    }

    public override void InternalShot(Vector3 position, Vector3 direction, out BlockProjectile projectile, int attackMask = 0, WeaponBooster booster = null, bool abilityShot = false)
    {
        // PrimaryState is set to Idle before ShotState on each shot, so ShotState is never
        // assigned while it is still the current state.
        PrimaryState = BaseState.Factory.Idle;
        PrimaryState = ShotState;

        ProjectileInitContext initContext = GetProjectileInitContext();
        // Booster factors scale the values after skills are applied, for example damage 15 × 1.5 =
        // 22.5; the scaled critical chance is not clamped again.
        if (booster != null)
        {
            initContext.Damage *= booster.damageBooster;
            initContext.MaxDistance *= booster.distanceBooster;
            initContext.CriticalDamageChance *= booster.criticalDamageBooster;
        }

        initContext.AttackMask = attackMask;
        initContext.Position = position;
        initContext.Direction = direction;

        // Ability modifiers run after the general projectile modifiers, so whatever they set
        // replaces earlier values for that shot.
        ApplyProjectileModifiers(initContext);
        if (abilityShot)
            ApplyAbilityOneShotModifiers(initContext);

        projectile = PrepareAndInsertProjectile(initContext, direction);
        {
            // Listeners get the position and direction as passed in, not any direction a subclass
            // derived for its projectiles.
            if (OnShoot != null)
                OnShoot(position, direction);
        }
    }

    /// <summary>
    /// Builds the stats panel rows: a caption row with an empty label, then damage, shoot time,
    /// clip size, reload, accuracy and critical chance, in that order.
    /// </summary>
    protected override List<ItemInfo> GetItemInfoInternal()
    {
        List<ItemInfo> info = new List<ItemInfo>();

        ProjectileInitContext initContext = GetProjectileInitContext();
        // Base and owner columns appear only when there is an owner, and this also guards the
        // SkillsProvider uses inside the Collect methods.
        bool drawBase = SkillsProvider != null;

        AdvancedWeaponData captionData = new AdvancedWeaponData();
        captionData.totalValue = "TOTAL".Localize().SetColor(captionColor);
        if (drawBase)
        {
            captionData.baseValue = "BASE".Localize().SetColor(captionColor);
            captionData.skillValue = "OWNER".Localize().SetColor(captionColor);
        }
        info.Add(new ItemInfo(string.Empty, captionData));

        CollectDamage(initContext, ref info, drawBase);
        CollectShootingTime(initContext, ref info, drawBase);
        CollectClipSize(initContext, ref info, drawBase);
        CollectReload(initContext, ref info, drawBase);
        CollectAccuracy(initContext, ref info, drawBase);
        CollectCriticalChance(initContext, ref info, drawBase);

        return info;
    }

    /// <summary>
    /// Builds rows showing this weapon's values and their difference from comparedWeapon. A
    /// positive difference means this weapon's value is higher. Nothing is returned unless the
    /// other weapon is ranged.
    /// </summary>
    public override List<ItemInfo> Compare(Weapon comparedWeapon)
    {
        List<ItemInfo> statInfo = new List<ItemInfo>();
        if (comparedWeapon == null || !comparedWeapon.IsRangedWeapon())
            return statInfo;

        AdvancedWeaponData captionData = new AdvancedWeaponData();
        captionData.totalValue = "CURR".Localize().SetColor(captionColor);
        captionData.skillValue = "DIFF".Localize().SetColor(captionColor);
        statInfo.Add(new ItemInfo(string.Empty, captionData));

        IWeaponSkillProvider providerCache = SkillsProvider;

        // Both contexts are computed with the compared weapon's owner, so skills cannot skew the
        // difference. The original provider is put back at the end, and a throw before then would
        // leave it swapped.
        SkillsProvider = comparedWeapon.SkillsProvider;

        ProjectileInitContext current = GetProjectileInitContext();
        ProjectileInitContext compare = comparedWeapon.GetProjectileInitContext();


        // These skills are read after the swap, and they drive the shot-time ratio for each
        // weapon.
        IWeaponSkill currSkill = WeaponSkill;
        IWeaponSkill compSkill = comparedWeapon.WeaponSkill;

        AdvancedWeaponData damageData = new AdvancedWeaponData();

        damageData.totalValue = current.Damage.ToString("##0.##");
        float deltaDamage = current.Damage - compare.Damage;
        if (deltaDamage.IsFloatNotNull())
        {
            string sign = deltaDamage > 0 ? "+" : string.Empty;
            damageData.skillValue = (sign + deltaDamage.ToString("##0.##")).SetColor(deltaDamage > 0f ? skillPositive : skillNegative);
        }
        damageData.captionTooltip = WeaponDamageTooltipString.Localize(ELCategory.Tooltip);
        statInfo.Add(new ItemInfo("DAMAGE".Localize(), damageData));

        AdvancedWeaponData shootData = new AdvancedWeaponData();
        float currTime = BaseShotTime / currSkill.ShootTimeModifier;
        shootData.totalValue = currTime.TimeToStringAdv();
        float compTime = comparedWeapon.BaseShotTime / compSkill.ShootTimeModifier;
        float deltaTime = currTime - compTime;
        if (deltaTime.IsFloatNotNull())
        {
            string sign = deltaTime > 0 ? "+" : string.Empty;
            // A shorter shot time is better, so a negative difference takes the positive colour.
            shootData.skillValue = (sign + deltaTime.TimeToStringAdv()).SetColor(deltaTime < 0f ? skillPositive : skillNegative);
        }
        shootData.captionTooltip = ShotTimeTooltipString.Localize(ELCategory.Tooltip);
        statInfo.Add(new ItemInfo("SHOOT TIME".Localize(), shootData));

        AdvancedWeaponData clipData = new AdvancedWeaponData();

        clipData.totalValue = BaseMagazineSize.ToString();
        // For example, a clip of 12 against 8 gives +4 in the positive colour.
        int deltaClip = BaseMagazineSize - comparedWeapon.BaseMagazineSize;
        if (deltaClip != 0)
        {
            string sign = deltaClip > 0 ? "+" : string.Empty;
            clipData.skillValue = (sign + deltaClip).SetColor(deltaClip > 0 ? skillPositive : skillNegative);
        }
        clipData.captionTooltip = BulletsAmountTooltipString.Localize(ELCategory.Tooltip);

        statInfo.Add(new ItemInfo("CLIP SIZE".Localize(), clipData));

        AdvancedWeaponData reloadData = new AdvancedWeaponData();

        // Both reload times divide by the same coefficient from the borrowed provider, so the
        // difference reflects only the two base reload times.
        float currReload = BaseReloadTime / (SkillsProvider == null ? 1f : SkillsProvider.WeaponReloadTimeCoefficient);
        reloadData.totalValue = currReload.TimeToStringAdv();
        float compReload = comparedWeapon.BaseReloadTime / (SkillsProvider == null ? 1f : SkillsProvider.WeaponReloadTimeCoefficient);
        float deltaReload = currReload - compReload;
        if (deltaReload.IsFloatNotNull())
        {
            string sign = deltaReload > 0 ? "+" : string.Empty;
            reloadData.skillValue = (sign + deltaReload.TimeToStringAdv()).SetColor(deltaReload < 0f ? skillPositive : skillNegative);
        }
        reloadData.captionTooltip = WeaponReloadTooltipString.Localize(ELCategory.Tooltip);
        statInfo.Add(new ItemInfo("RELOAD".Localize(), reloadData));

        // Each hit chance uses that weapon's own dispersion sector and its context accuracy, so
        // spread differences show up here.
        float currAccuracy = MathHelper.GetHitChanceUI(DispersionSector, current.Accuracy);
        float compAccuracy = MathHelper.GetHitChanceUI(comparedWeapon.DispersionSector, compare.Accuracy);
        float deltaAccuracy = currAccuracy - compAccuracy;

        AdvancedWeaponData accuracyData = new AdvancedWeaponData();

        accuracyData.totalValue = currAccuracy.PercentToStringFormat("##0.##");

        if (deltaAccuracy.IsFloatNotNull())
        {
            string sign = deltaAccuracy > 0 ? "+" : string.Empty;
            accuracyData.skillValue = (sign + deltaAccuracy.PercentToStringFormat("##0.##")).SetColor(deltaAccuracy > 0f ? skillPositive : skillNegative);
        }
        accuracyData.captionTooltip = WeaponAccuracyTooltipString.Localize(ELCategory.Tooltip);
        statInfo.Add(new ItemInfo("ACCURACY".Localize(), accuracyData));

        AdvancedWeaponData critData = new AdvancedWeaponData();

        critData.totalValue = current.CriticalDamageChance.PercentToStringFormat("##0.##");

        float deltaCrit = current.CriticalDamageChance - compare.CriticalDamageChance;
        if (deltaCrit.IsFloatNotNull())
        {
            string sign = deltaCrit > 0f ? "+" : string.Empty;
            critData.skillValue = (sign + deltaCrit.PercentToStringFormat("##0.##")).SetColor(deltaCrit > 0f ? skillPositive : skillNegative);
        }

        critData.captionTooltip = CriticalChanceTooltipString.Localize(ELCategory.Tooltip);
        statInfo.Add(new ItemInfo("CRITICAL CHANCE".Localize(), critData));

        // Restores the provider cached before the swap, so the comparison leaves this weapon's
        // owner unchanged.
        SkillsProvider = providerCache;

        return statInfo;
    }
}
