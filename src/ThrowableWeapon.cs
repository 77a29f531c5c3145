/*
 * Base for thrown, exploding weapons: it turns the owner's skill and booster values into a
 * projectile, launches it, and builds the stat rows shown in item tooltips. On a shot,
 * InternalShot fills a ProjectileInitContext with damage, range, critical chance and accuracy,
 * then calls the modifier hooks. PrepareAndInsertProjectile then randomizes the direction, creates
 * the projectile from ProjectileContext and registers it with BlockProjectileManager. For
 * tooltips, GetItemInfoInternal builds its own context through GetProjectileInitContext and passes
 * it to CollectDamage, CollectRange and CollectAccuracy in that order. InitInternal must run
 * before a throw so that MaxSpeed holds the projectile's configured speed.
 */
using Damage.ProjectileBlocks;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// class for all explosing throwable items (grenades and tnt)
/// </summary>
public abstract class ThrowableWeapon : Weapon, IThrowable
{
    /// <summary>
    /// Keys passed to Localize to get the caption tooltips of the damage, range and accuracy rows
    /// built below.
    /// </summary>
    protected const string WeaponDamageTooltipString = "Weapon damage";
    protected const string MaxRangeTooltipString = "Throwing max range";
    protected const string WeaponAccuracyTooltipString = "Throw Accuracy";
    /// <summary>
    /// Backing value for MaxSpeed; InitInternal seeds it from the projectile's move speed, and the
    /// setter can change it later while BaseMaxSpeed keeps the original.
    /// </summary>
    private float _throwSpeed;
    
    #region BaseConstructors

    /// <summary>
    /// Both the primary and the secondary shot states are the throw state, so either shot action
    /// throws; the prepare and reload states come from the shared state factory.
    /// </summary>
    public ThrowableWeapon(): base()
    {
        SecondShotState = ShotState = BaseState.Factory.Throw;

        PrepareState = BaseState.Factory.PrepareThrow;
        ReloadState = BaseState.Factory.Reload;
    }
    #endregion

    public override float MaxDistance
    {
        get
        {
            // With a skill, the range is base range plus the owner's throw-distance bonus, capped
            // by the skill's allowed range: base 10, bonus 3, cap 12 gives 12. Without a skill,
            // the base range is capped at 50.
            IWeaponSkill psk = GetWeaponSkill(SkillsProvider);
            return psk != null ? Mathf.Min(BaseMaxDistance + SkillsProvider.ThrowDistanceAmplifier, psk.MaxAllowedShootingRange) : Mathf.Min(BaseMaxDistance, 50f);
        }
    }

    /// <summary>
    /// Keeps the speed read from the context in InitInternal, unaffected by later writes to
    /// MaxSpeed.
    /// </summary>
    public float BaseMaxSpeed { get; private set; }

    #region methods

    /// <summary>
    /// Restores an item from save data, but the quality is always forced to Common whatever was
    /// saved. The count is clamped to 1.._maxCount, so a saved 0 becomes 1.
    /// </summary>
    public override void ApplyModifiers(ItemSaveData saveData)
    {
        Id = saveData.id;
        Quality = EItemQualityType.Common;
        ParentId = saveData.parentId;
        _count = Mathf.Clamp(saveData.count, 1, _maxCount);
        BasePriceModifier = saveData.basePriceModifier;
    }

    #region shot

    public virtual float MaxSpeed
    {
        get { return _throwSpeed; }
        set { _throwSpeed = value; }
    }


    /// <summary>
    /// Copies the projectile's configured move speed into both the fixed base speed and the
    /// adjustable throw speed.
    /// </summary>
    protected override void InitInternal(WeaponContext context)
    {
        BaseMaxSpeed = _throwSpeed = context.ProjectileContext.moveBlockContext.speed;
    }

    protected override BlockProjectile PrepareAndInsertProjectile(ProjectileInitContext initContext,
        Vector3 direction)
    {
        // A sector of zero or less keeps the exact requested direction; otherwise the direction is
        // randomized using the sector and the context's accuracy.
        if (DispersionSector > 0f)
            direction = MathHelper.ShuffleDirection(direction, DispersionSector, initContext.Accuracy);

        // MaxSpeed is read at throw time, so a value set through its setter affects the next
        // throw.
        initContext.MaxSpeed = MaxSpeed;

        // Overwrites the direction InternalShot stored with the possibly dispersed one, so the
        // projectile flies along this value.
        initContext.Direction = direction;

        BlockProjectile projectile =
            BlockProjectile.Factory.Instance.CreateModel(ProjectileContext);

        projectile.ApplyModifiers(initContext);
        // Links the projectile to the value returned by GetExperienceReceiver, and only then
        // registers it with the manager; the same instance is returned to the caller.
        projectile.DamageDealerData = GetExperienceReceiver();
        BlockProjectileManager.instance.InsertNewProjectile(projectile);

        return projectile;
    }

    public override void InternalShot(Vector3 position, Vector3 direction, out BlockProjectile projectile,
        int attackMask = 0, WeaponBooster booster = null, bool abilityShot = false)
    {
        // Assigns Idle and then the throw state, in that order, before building the projectile.
        PrimaryState = BaseState.Factory.Idle;
        PrimaryState = ShotState;

        IWeaponSkill psk = GetWeaponSkill(SkillsProvider);
        ProjectileInitContext initContext = new ProjectileInitContext(ProjectileContext);

        // Damage is base damage times the skill coefficient: 100 × 1.2 = 120. A booster with
        // damageBooster 1.5 then makes it 180. Without a skill, the coefficient is 1 and the
        // critical and accuracy bonuses are 0.
        initContext.Damage = BaseDamage * (psk == null ? 1.0f : psk.DamageCoefficient);
        initContext.MaxDistance = MaxDistance;
        initContext.CriticalDamageChance = BaseProjectileCriticalChance + (psk == null ? 0.0f : psk.CriticalDamageChanceAmplifier);
        // Booster factors multiply the values already adjusted by the skill, including the
        // critical chance.
        if (booster != null)
        {
            initContext.Damage *= booster.damageBooster;
            initContext.MaxDistance *= booster.distanceBooster;
            initContext.CriticalDamageChance *= booster.criticalDamageBooster;
        }
        initContext.AttackMask = attackMask;
        initContext.ParentId = ParentId;

        initContext.Position = position;
        initContext.Direction = direction;
        initContext.Accuracy = psk == null ? 0.0f: psk.ShootingAccuracyAmplifier;

        // Ability modifiers run after the general projectile modifiers, so where both set the same
        // field, the ability's value is the one kept.
        ApplyProjectileModifiers(initContext);

        if (abilityShot)
        {
            ApplyAbilityOneShotModifiers(initContext);
        }

        projectile = PrepareAndInsertProjectile(initContext, direction);

        // Listeners receive the requested position and direction, not the dispersed direction the
        // projectile actually uses.
        if (OnShoot != null)
        {
            OnShoot.Invoke(position, direction);
        }
    }

    #region item's actions methods

    protected virtual void CollectDamage(ProjectileInitContext initContext, ref List<ItemInfo> itemInfo, bool drawBase)
    {
        AdvancedWeaponData weaponDamageInfo = new AdvancedWeaponData();
        // The total comes from the context's damage, printed with at most two decimals ("##0.##",
        // so 112.5 prints as 112.5).
        weaponDamageInfo.totalValue = initContext.Damage.ToString("##0.##");

        if (drawBase)
        {
            weaponDamageInfo.baseValue = BaseDamage.ToString("##0.##").SetColor(Weapon.baseColor);

            // Difference between the shown total and base damage: base 100 with total 112.5 gives
            // "+12.5" in the positive color. The perk tooltip appears only when the perk amplifier
            // is above zero.
            float damageModifier = initContext.Damage - BaseDamage;

            if (MathHelper.IsFloatNotNull(damageModifier))
            {
                string resultString = damageModifier > 0.0f ? "+" : string.Empty;
                weaponDamageInfo.skillValue = (resultString + damageModifier.ToString("##0.##")).SetColor(damageModifier > 0.0f ? Weapon.skillPositive : Weapon.skillNegative);
                weaponDamageInfo.tooltipText = SkillsProvider.RangeWeaponPerksModifiers.weaponDamageAmplifier > 0 ? "FROM PERK".Localize(ELCategory.UGUI) + ": " + SkillsProvider.RangeWeaponPerksModifiers.weaponDamageAmplifier : string.Empty;
            }
        }

        weaponDamageInfo.captionTooltip = WeaponDamageTooltipString.Localize(ELCategory.Tooltip);

        itemInfo.Add(new ItemInfo("DAMAGE".Localize(ELCategory.UGUI), weaponDamageInfo));
    }

    /// <summary>
    /// item info ability block creation
    /// </summary>
    protected virtual void CollectRange(ProjectileInitContext initContext, ref List<ItemInfo> itemInfo, bool drawBase)
    {
        AdvancedWeaponData basicWeaponRange = new AdvancedWeaponData();
        // The total shows the context's MaxDistance, which is already capped by the skill's
        // allowed range.
        basicWeaponRange.totalValue = initContext.MaxDistance.ToString("##0.##");

        if (drawBase)
        {
            basicWeaponRange.baseValue = UIHelper.DistanceToString(BaseMaxDistance).SetColor(Weapon.baseColor);

            // damageModifier holds the range difference here: base 10 with total 13 shows "+3". A
            // cap below the base range makes it negative.
            float damageModifier = initContext.MaxDistance - BaseMaxDistance;

            if (MathHelper.AreFloatsNotEqual(damageModifier, 0.0f))
            {
                string resultString = damageModifier > 0.0f ? "+" : string.Empty;
                basicWeaponRange.skillValue = (resultString + UIHelper.DistanceToString(damageModifier)).SetColor(damageModifier > 0.0f ? Weapon.skillPositive : Weapon.skillNegative);

                // The strength line is added only when a provider exists and its throw-distance
                // bonus is nonzero.
                if (SkillsProvider != null && MathHelper.AreFloatsNotEqual(SkillsProvider.ThrowDistanceAmplifier, 0))
                {
                    string skillString = SkillsProvider.ThrowDistanceAmplifier > 0.0f ? "+" : string.Empty;
                    basicWeaponRange.tooltipText = "FROM STRENGTH".Localize(ELCategory.UGUI) + ": " + (skillString + UIHelper.DistanceToString(SkillsProvider.ThrowDistanceAmplifier)).SetColor(SkillsProvider.ThrowDistanceAmplifier > 0.0f ? Weapon.skillPositive : Weapon.skillNegative);
                }
            }
        }

        basicWeaponRange.captionTooltip =  MaxRangeTooltipString.Localize(ELCategory.Tooltip);

        itemInfo.Add(new ItemInfo("RANGE".Localize(ELCategory.UGUI), basicWeaponRange));
    }

    protected virtual void CollectAccuracy(ProjectileInitContext initContext, ref List<ItemInfo> itemInfo, bool drawBase)
    {
        float maxDispersion = SpecialModifiersCharacter.Context.maxDispersion;
        AdvancedWeaponData basicWeaponRange = new AdvancedWeaponData();

       
        // Effective dispersion is the sector minus accuracy × 100, clamped to 0..DispersionSector,
        // so it never exceeds the weapon's own sector. With sector 30 and accuracy 0.1, it is 30 −
        // 10 = 20.
        var modifiedDispersion = Mathf.Clamp(DispersionSector - initContext.Accuracy * 100, 0f, DispersionSector);
        // Accuracy as a fraction of the character-wide maximum dispersion: with maxDispersion 90
        // and effective 20, it is 70/90 ≈ 0.78.
        var totalValue = (maxDispersion - modifiedDispersion)/maxDispersion;
        basicWeaponRange.totalValue = UIHelper.PercentToString(totalValue);

        if (drawBase)
        {
            // The base accuracy ignores skills: (90 − 30)/90 ≈ 0.67, so the example above shows a
            // difference of about +0.11.
            var baseValue = ((maxDispersion - DispersionSector)/maxDispersion);
            var differenceFromBonuses = totalValue - baseValue;
            basicWeaponRange.baseValue = UIHelper.PercentToStringFormat(((maxDispersion - DispersionSector) / maxDispersion)).SetColor(Weapon.baseColor);

            if (!MathHelper.IsFloatNull(differenceFromBonuses))
            {
                string resultString = differenceFromBonuses > 0.0f ? "+" : string.Empty;
                resultString = resultString + UIHelper.PercentToStringFormat(differenceFromBonuses);
                basicWeaponRange.skillValue = initContext.Accuracy > 0 ? resultString.SetColor(Weapon.skillPositive) : resultString.SetColor(Weapon.skillNegative);
                basicWeaponRange.tooltipText = "FROM SKILL".Localize(ELCategory.UGUI) + ": " + basicWeaponRange.skillValue;
            }
        }

        basicWeaponRange.captionTooltip = WeaponAccuracyTooltipString.Localize(ELCategory.Tooltip);

        itemInfo.Add(new ItemInfo("ACCURACY".Localize(ELCategory.UGUI), basicWeaponRange));
    }

    /// <summary>
    /// Builds the same skill-based stats as InternalShot, then adds the provider's flat perk
    /// bonuses: 100 × 1.2 + 5 = 125. It uses no booster, position, direction or attack mask, so it
    /// serves tooltip display.
    /// </summary>
    public override ProjectileInitContext GetProjectileInitContext()
    {
        ProjectileInitContext result = new ProjectileInitContext(ProjectileContext);

        IWeaponSkill psk = GetWeaponSkill(SkillsProvider);

        result.Damage = BaseDamage * (psk == null ?  1.0f: psk.DamageCoefficient);
        result.MaxDistance = MaxDistance;
        result.CriticalDamageChance = BaseProjectileCriticalChance + (psk == null ? 0.0f : psk.CriticalDamageChanceAmplifier);
        result.ParentId = ParentId;
        result.Accuracy = psk == null ? 0.0f : psk.ShootingAccuracyAmplifier;

        if (SkillsProvider != null)
        {
            result.Damage += SkillsProvider.RangeWeaponPerksModifiers.weaponDamageAmplifier;
            result.CriticalDamageChance += SkillsProvider.RangeWeaponPerksModifiers.weaponCriticalDamageChanceAmplifier;
        }

        return result;
    }

    public override List<ItemInfo> Compare(Weapon comparedWeapon)
    {
        return null;
    }

    protected override List<ItemInfo> GetItemInfoInternal()
    {
        // A header row comes first; the stat rows follow in the order damage, range, accuracy.
        List<ItemInfo> result = new List<ItemInfo>();

        ProjectileInitContext initContext = GetProjectileInitContext();

        // BASE and OWNER columns are drawn only when a skills provider is set. The same flag goes
        // to every row, so the columns stay aligned.
        bool drawBase = SkillsProvider != null;
        AdvancedWeaponData additionalInfo = new AdvancedWeaponData();

        additionalInfo.totalValue = "TOTAL".Localize(ELCategory.UGUI).SetColor(Weapon.captionColor);
        if (drawBase)
        {
            additionalInfo.baseValue = "BASE".Localize(ELCategory.UGUI).SetColor(Weapon.captionColor);
            additionalInfo.skillValue = "OWNER".Localize(ELCategory.UGUI).SetColor(Weapon.captionColor);
        }

        result.Add(new ItemInfo(string.Empty, additionalInfo));
        CollectDamage(initContext, ref result, drawBase);
        CollectRange(initContext, ref result, drawBase);
        CollectAccuracy(initContext, ref result, drawBase);

        return result;
    }

    #endregion
    #endregion
    #endregion

    #region new
    #region IThrowable

    public float Radius
    {
        get
        {
            // The throw's effect radius is the radius of the projectile's main effect context.
            return ProjectileContext.mainEffectContext.effectRadius;
        }
    }

    /// <summary>
    /// Changed only through Lock; nothing in this class reads it.
    /// </summary>
    public bool IsLocked { get; private set; }

    public void Lock(bool state)
    {
        IsLocked = state;
    }

    /// <summary>
    /// Forwards to the inherited Shoot and returns its float result unchanged.
    /// </summary>
    public float Throw(float dt, Vector3 position, Vector3 direction, int attackMask)
    {
        return Shoot(dt, position, direction, attackMask);
    }
    #endregion
    #endregion

    public override EItemType Type
    {
        get { return EItemType.ThrowableItem; }
    }
}
