/*
 * Models a weapon whose stats come from a WeaponContext and quality modifiers, and whose shooting
 * and reloading advance in per-frame time steps. The nested Factory picks the concrete subclass
 * from the context's weaponType, calls InitWithContextMain, and then calls
 * ApplyModifiers(saveData). ApplyModifiers rescales the base stats that InitWithContext copied,
 * reading the original context values each time. Shoot and Reload build up time counters on the
 * instance until a threshold is reached, change magazine and reserve counts, switch PrimaryState,
 * and return any leftover time. The skills provider, when it yields a skill, scales shot speed,
 * reload time and damage estimates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class Weapon : Item<WeaponContext, Weapon>
{
    protected const float MaxAllowedShootingRange = 50f;
    public string SoundUri { get; private set; }
    public delegate void ActiveStateChangedDelegate(bool value);
    public ActiveStateChangedDelegate OnActiveStateChangedDelegate { get; set; }
    public Damage.ProjectileBlocks.BlockProjectileContext ProjectileContext { get; set; }
    public delegate void OnShootDelegate(Vector3 position, Vector3 direction);
    public OnShootDelegate OnShoot { protected get; set; }
    private bool _active;
    private string[] _itemQualityPrefixes;
    private float _contextDispersion;
    /// <summary>
    /// True from the moment a shot fires until AfterShotDelay reaches BaseAfterShotDelay; while it
    /// is set and that delay is positive, Shoot stops adding to ShotTime.
    /// </summary>
    protected bool afterShotState;

    private IWeaponSkillProvider _skillsProvider;

    public IWeaponSkillProvider SkillsProvider
    {
        get { return _skillsProvider; }
        set { _skillsProvider = value; }
    }

    /// <summary>
    /// Worked out again on every read through the subclass's GetWeaponSkill, so it follows
    /// SkillsProvider changes and can be null.
    /// </summary>
    public IWeaponSkill WeaponSkill
    {
        get { return GetWeaponSkill(SkillsProvider); }
    }

    protected abstract IWeaponSkill GetWeaponSkill(IWeaponSkillProvider provider);

    public bool IsTwoHandsView { get; private set; }
    public float BaseProjectileCriticalChance { get; private set; }
    protected float BaseMaxDistance { get; private set; }

    public float BaseReloadTime { get; private set; }

    /// <summary>
    /// Reload time built up for the reload in progress; Reload sets it back to 0 when the reload
    /// completes, and IsReloading reads it.
    /// </summary>
    public float ReloadTime { get; set; }

    public float BaseShotTime { get; private set; }

    /// <summary>
    /// Shot time built up towards BaseShotTime; Shoot sets it back to 0 when the shot fires.
    /// </summary>
    public float ShotTime { get; set; }

    public float BaseShotDelay { get; private set; }


    /// <summary>
    /// Shoot sets this to BaseShotDelay after each shot and returns dt untouched while it is
    /// positive; nothing in this class lowers it.
    /// </summary>
    public float ShotDelay { get; set; }

    public float BaseAfterShotDelay { get; private set; }


    public float AfterShotDelay { get; protected set; }

    /*the bullets that are in the magazine, weapon fires only what is in the clip */
    public int MagazineSize { get; protected set; }

    /// <summary>
    /// Reserve rounds held outside the magazine; Reload moves rounds from here into MagazineSize.
    /// </summary>
    public int TotalBullets { get; set; }


    public int MaxBullets { get; private set; }

    public int BulletsPerShot { get; private set; }

    public int BaseMagazineSize { get; private set; }
    public float BaseEffectRadius { get; private set; }


    public float BaseDamage { get; protected set; }


    public virtual float DispersionSector { get; set; }

    /// <summary>
    /// Also true when the magazine is empty but the reserve is not, so a true value may still mean
    /// a reload is needed first.
    /// </summary>
    public bool CanShot
    {
        get { return MagazineSize > 0 || TotalBullets > 0; }
    }

    public bool HasBullets
    {
        get { return MagazineSize > 0; }
    }

    public bool CanReload
    {
        get { return TotalBullets > 0; }
    }

    public bool NeedReload
    {
        // Compares against BaseMagazineSize, the capacity set from the context, not against the
        // current count.
        get { return MagazineSize < BaseMagazineSize; }
    }

    public bool IsReloading()
    {
        return ReloadTime > 0;
    }

    public BaseState ShotState { get; protected set; }

    public BaseState PrepareState { get; protected set; }

    public BaseState ReloadState { get; protected set; }

    public BaseState SecondShotState { get; protected set; }


    public EWeaponType WeaponType { get; set; }

    /// <summary>
    /// Builds a new receiver on each call; PrepareAndInsertProjectile attaches it to every
    /// projectile so that damage is credited to the skills provider and the skill's kind.
    /// </summary>
    protected ExpReceiver GetExperienceReceiver()
    {
        return new ExpReceiver()
        {
            dealer   = SkillsProvider,
            skillKind = GetWeaponSkill(SkillsProvider).SkillKind
        };
    }

    public bool Active
    {
        get { return _active; }
        // Calls the handler with the new value before _active changes, so a handler that reads
        // Active still sees the old state; it also fires when the value does not change.
        set
        {
            if (OnActiveStateChangedDelegate != null)
                OnActiveStateChangedDelegate(value);

            _active = value;
        }
    }

    /// <summary>
    /// These static colors are read once from SpecialModifiersWeapon.Context, when the Weapon type
    /// is first initialized.
    /// </summary>
    protected static Color captionColor = SpecialModifiersWeapon.Context.caprionColor;
    protected static Color baseColor = SpecialModifiersWeapon.Context.baseValueColor;
    protected static Color skillPositive = SpecialModifiersWeapon.Context.skillPositiveColor;
    protected static Color skillNegative = SpecialModifiersWeapon.Context.skillNegativeColor;
    protected static Color comparationPositive = SpecialModifiersWeapon.Context.comparationPositiveColor;
    protected static Color comparationNegative = SpecialModifiersWeapon.Context.comparationNegativeColor;


    public abstract float MaxDistance { get; }

    public abstract ProjectileInitContext GetProjectileInitContext();
    public abstract void InternalShot(Vector3 position, Vector3 direction, out Damage.ProjectileBlocks.BlockProjectile projectile, int attackMask = 0, WeaponBooster booster = null, bool abilityShot = false);
    public abstract List<ItemInfo> Compare(Weapon comparedWeapon);

    public string MuzzleFlashUri { get; set; }

    #region Context

    /// <summary>
    /// Uses the Quality enum's integer value as the index; returns an empty string when no prefixes
    /// were given or the array is too short for that quality.
    /// </summary>
    public override string QualityPrefix
    {
        get
        {
            int index = (int) Quality;
            if (_itemQualityPrefixes != null && _itemQualityPrefixes.Length > index)
            {
                return _itemQualityPrefixes[index];
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// WeaponType is set before IsMeleeWeapon is called, so the melee check sees this context's
    /// type. InitInternal runs before ProjectileContext is assigned, so a subclass hook cannot read
    /// the projectile stats yet. The base damage, range and critical chance come from the
    /// projectile context, not from fields of the weapon context itself.
    /// </summary>
    protected override Weapon InitWithContext(WeaponContext context)
    {
        InitItem(context);

        _itemQualityPrefixes = context.qualityPrefixes;
        WeaponType = context.weaponType;
        IsTwoHandsView = context.isTwoHandView;
        SoundUri = context.soundsUri;
        MuzzleFlashUri = context.muzzleFlashUri;

        BaseReloadTime = context.reloadTime;
        BaseShotTime = context.shotTime;

        BaseMagazineSize = MagazineSize = context.magazineSize;
        TotalBullets = context.totalBullets;

        BulletsPerShot = context.bulletsPerShot;
        MaxBullets = context.maxBullets;

        // Melee weapons always get a base shot delay of 0. For example, a Knife context with
        // shotDelay 0.3 still ends up with BaseShotDelay 0.
        float shotDelay = IsMeleeWeapon() ? 0 : context.shotDelay;
        BaseShotDelay = shotDelay;
        BaseAfterShotDelay = context.afterShotDelay;
        AfterShotDelay = 0;

        ReloadTime = 0;
        ShotDelay = 0;
        ShotTime = 0;

        InitInternal(context);
        ProjectileContext = context.ProjectileContext;
        BaseEffectRadius = context.ProjectileContext.mainEffectContext.effectRadius;
        _contextDispersion = context.dispersionSector;
        BaseDamage = ProjectileContext.mainEffectContext.damageBlockContext.damage;
        BaseMaxDistance = ProjectileContext.moveBlockContext.maxDistance;
        BaseProjectileCriticalChance =
            ProjectileContext.mainEffectContext.damageBlockContext.criticalDamageChance;
        DispersionSector = _contextDispersion;
        return this;
    }

    #endregion


    #region Type Check

    /// <summary>
    /// Turret types and TNT are neither ranged nor melee by these checks. Only weapons that count
    /// as ranged here get the quality modifiers for range and dispersion.
    /// </summary>
    public bool IsRangedWeapon()
    {
        return WeaponType == EWeaponType.Bow ||
               WeaponType == EWeaponType.Revolver ||
               WeaponType == EWeaponType.Rifle ||
               WeaponType == EWeaponType.Shotgun;
    }

    public bool IsMeleeWeapon()
    {
        return WeaponType == EWeaponType.Knife ||
               WeaponType == EWeaponType.Axe ||
               WeaponType == EWeaponType.Fists ||
               WeaponType == EWeaponType.Cudgel;
    }

    #endregion

    /// <summary>
    /// MaxBullets counts the rounds in the magazine too. For example, MaxBullets 30 and a magazine
    /// of 6 give 6 loaded and 24 in reserve.
    /// </summary>
    public void RechargeFullAmmo()
    {
        MagazineSize = BaseMagazineSize;
        TotalBullets = MaxBullets - BaseMagazineSize;
    }

    /// <summary>
    /// Does nothing while unit tests run, which leaves the raw context values in place. Every stat
    /// is worked out from the unmodified context (or _contextDispersion), so calling this again
    /// gives the same result. Non-ranged weapons still get the damage, price and critical
    /// modifiers, but keep the context's range and dispersion.
    /// </summary>
    public override void ApplyModifiers(ItemSaveData saveData)
    {
        base.ApplyModifiers(saveData);
        if (!Game.IsUnitTestRunning)
        {
            WeaponQualityModifiers quality = SpecialModifiersWeapon.Context.GetQualityModifier(Quality);
            float maxDistance = ProjectileContext.moveBlockContext.maxDistance;
            float dispersion = _contextDispersion;
            if (IsRangedWeapon())
            {
                maxDistance *= quality.rangeModifier;
                dispersion *= quality.dispersionModifier;
            }
            BasePriceModifier = quality.priceModifier;
            BaseDamage = ProjectileContext.mainEffectContext.damageBlockContext.damage * quality.damageModifier;
            BaseMaxDistance = maxDistance;
            var damageBlockContext = ProjectileContext.mainEffectContext.damageBlockContext;
            // Critical chance is computed from the unmodified context value and not written back,
            // so calling this again does not stack the modifier.
            BaseProjectileCriticalChance =
                damageBlockContext.criticalDamageChance * quality.criticalChanceModifier;
            DispersionSector = dispersion;
        }
    }

    public void ApplyModifiers(WeaponModifierContext modifiersContext)
    {

    }

    #region Main
        
    protected virtual void InitInternal(WeaponContext context)
    {
    }

    /// <summary>
    /// The time per round is BaseReloadTime divided by the provider's reload coefficient (only when
    /// a skill exists) and by BaseMagazineSize, and the reload lasts that long for each missing
    /// round. For example, with reload 2, magazine 6, coefficient 1, 3 rounds missing and 10 in
    /// reserve, each round takes 0.333 and the reload takes 1.0. Two calls with dt 0.5 finish it
    /// and return 0. If nothing is missing or the reserve is empty, the target is 0 and the first
    /// call finishes at once.
    /// </summary>
    public virtual float Reload(float dt)
    {
        ReloadTime += dt;
        // Fill only the missing slots, and no more than the reserve holds.
        int amountBulets = BaseMagazineSize - MagazineSize;
        if (amountBulets > TotalBullets)
        {
            amountBulets = TotalBullets;
        }
        IWeaponSkill skill = GetWeaponSkill(SkillsProvider);
        float notModifiedSingletimeAmmoRecharge = BaseReloadTime / (skill == null ? 1 : SkillsProvider.WeaponReloadTimeCoefficient) / BaseMagazineSize;
        float setTime = amountBulets * notModifiedSingletimeAmmoRecharge;
        // Set on every call while the reload is running, and switched to Idle below once it
        // completes.
        PrimaryState = ReloadState;
        float diff = ReloadTime - setTime;
        if (diff >= 0)
        {

            IsNeedForceReload = false;
            MagazineSize += amountBulets;

            MagazineSize = Mathf.Clamp(MagazineSize, 0, BaseMagazineSize);
            ReloadTime = 0;

            TotalBullets -= amountBulets;
            // The leftover time returned is capped at this frame's dt, so time that built up over
            // earlier frames is never returned as extra.
            diff = diff > dt ? dt : diff;
        }

        if (diff >= 0)
        {
            PrimaryState = BaseState.Factory.Idle;
        }

        return diff < 0 ? 0 : diff;
    }

    /// <summary>
    /// For callers that don't need the projectile that was created.
    /// </summary>
    public float Shoot(float dt, Vector3 position, Vector3 direction, int attackMask = 0, WeaponBooster booster = null)
    {
        Damage.ProjectileBlocks.BlockProjectile projectile;
        return Shoot(dt, position, direction, out projectile, attackMask, booster);
    }

    /// <summary>
    /// Returns the time left over beyond the phase that just finished. For example, with
    /// BaseShotTime 0.5, dt 0.2, no skill and no booster, the third call brings ShotTime to 0.6,
    /// fires, and leaves 0.1. If BaseAfterShotDelay is positive, the same call's dt also counts
    /// towards AfterShotDelay, and diff is replaced by that phase's remainder.
    /// </summary>
    public virtual float Shoot(float dt, Vector3 position, Vector3 direction, out Damage.ProjectileBlocks.BlockProjectile projectile, int attackMask = 0, WeaponBooster booster = null)
    {
        projectile = null;
        if (ShotDelay > 0)
        {
            Debug.Log("Not supported case: ShotDelay > 0 (" + ShotDelay + ")");
            return dt;
        }

        // Booster values of zero or less are ignored and the speed stays at 1.
        float boostSpeed = 1;
        if (booster != null && booster.shootingSpeedBooster > 0)
        {
            boostSpeed = booster.shootingSpeedBooster;
        }

        float diff = 0;
        // The shot phase runs when no after-shot wait is pending, or when the weapon has no
        // after-shot delay at all.
        if (!afterShotState || BaseAfterShotDelay <= 0)
        {
            if (PrepareState != null)
            {
                PrimaryState = PrepareState;
            }

            IWeaponSkill skill = GetWeaponSkill(SkillsProvider);
            float shotSpeed = boostSpeed * (skill == null ? 1 : skill.ShootTimeModifier);
            ShotTime += dt * shotSpeed;
            diff = ShotTime - BaseShotTime;
            if (ShotTime >= BaseShotTime)
            {
                ShotDelay = BaseShotDelay;
                InternalShot(position, direction, out projectile, attackMask, booster);
                // Removes one round per completed shot; BulletsPerShot is not used here.
                MagazineSize -= 1;
                ShotTime = 0;
                // Because this is set before the next block, a weapon with an after-shot delay
                // starts that wait in the same call that fired.
                afterShotState = true;
            }
        }

        if (afterShotState && BaseAfterShotDelay > 0)
        {
            AfterShotDelay += dt;
            diff = AfterShotDelay - BaseAfterShotDelay;
            if (AfterShotDelay >= BaseAfterShotDelay)
            {
                AfterShotDelay = 0;
                afterShotState = false;
            }
        }

        return diff < 0 ? 0 : diff;
    }

    /// <summary>
    /// Randomizes the direction only when DispersionSector is positive, using the init context's
    /// accuracy. Creates the projectile from the shared ProjectileContext, applies the init
    /// context, attaches the experience receiver and registers the projectile with the manager.
    /// </summary>
    protected virtual Damage.ProjectileBlocks.BlockProjectile PrepareAndInsertProjectile(ProjectileInitContext initContext, Vector3 direction)
    {
        if (DispersionSector > 0)
        {
            direction = MathHelper.ShuffleDirection(direction, DispersionSector, initContext.Accuracy);
        }
        initContext.Direction = direction;
        var projectile =
            Damage.ProjectileBlocks.BlockProjectile.Factory.Instance.CreateModel(ProjectileContext);
        projectile.ApplyModifiers(initContext);
        projectile.DamageDealerData = GetExperienceReceiver();
        InsertProjectile(projectile);

        return projectile;
    }

    protected static void InsertProjectile(Damage.ProjectileBlocks.BlockProjectile projectile)
    {
        Damage.ProjectileBlocks.BlockProjectileManager.instance.InsertNewProjectile(projectile);
    }

    protected virtual void ApplyProjectileModifiers(ProjectileInitContext context)
    {

    }

    protected virtual void ApplyAbilityOneShotModifiers(ProjectileInitContext context)
    {

    }

    #endregion


    /// <summary>
    /// Damage for one magazine cycle, using the unmodified context damage rather than BaseDamage.
    /// For example, damage 10, coefficient 1, reload 2, magazine 6 and shot time 0.5 give 10 / (2 +
    /// 3) = 2.
    /// </summary>
    public float GetDamagePerSec()
    {
        IWeaponSkill skill = GetWeaponSkill(SkillsProvider);
        return ProjectileContext.mainEffectContext.damageBlockContext.damage *
               (skill == null ? 1 : skill.DamageCoefficient) / // not real damage, but estimated
               (BaseReloadTime + BaseMagazineSize * BaseShotTime);
    }

    /// <summary>
    /// Adds the current ReloadTime, divided by the provider's reload coefficient, to the requested
    /// time before multiplying by the rate from GetDamagePerSec.
    /// </summary>
    public float EstimateDamage(float time)
    {
        IWeaponSkill skill = GetWeaponSkill(SkillsProvider);
        return GetDamagePerSec() * (time + ReloadTime / (skill == null ? 1 : SkillsProvider.WeaponReloadTimeCoefficient));
    }

    /// <summary>
    /// Clears the delegates and the provider before the base teardown, so they no longer hold
    /// references to this weapon.
    /// </summary>
    public override void Destroy()
    {
        OnActiveStateChangedDelegate = null;
        OnShoot = null;
        SkillsProvider = null;
        base.Destroy();
    }


    #region Factory

    public class Factory : BaseFactory<Weapon, WeaponView, WeaponController, WeaponContext, WeaponHolder, Factory>
    {
        protected override Weapon InternalCreateModel(WeaponContext context, ItemSaveData saveData)
        {
            Weapon model = null;

            // A weapon type not listed here leaves model null; it is then returned without being
            // initialized.
            switch (context.weaponType)
            {
                case EWeaponType.Fists:
                {
                    model = new Fists();
                    break;
                }
                case EWeaponType.Knife:
                {
                    model = new Knife();
                    break;
                }
                case EWeaponType.Axe:
                {
                    model = new Axe();
                    break;
                }
                case EWeaponType.Cudgel:
                {
                    model = new Cudgel();
                    break;
                }
                case EWeaponType.Revolver:
                {
                    model = new RevolverWeapon();
                    break;
                }
                case EWeaponType.Rifle:
                {
                    model = new RifleWeapon();
                    break;
                }
                case EWeaponType.Shotgun:
                {
                    model = new ShotgunWeapon();
                    break;
                }
                case EWeaponType.CannonTurret:
                {
                    model = new CannonTurretWeapon();
                    break;
                }
                case EWeaponType.GatlingTurret:
                {
                    model = new GatlingTurretWeapon();
                    break;
                }
                case EWeaponType.HowitzerTurret:
                {
                    model = new HowitzerTurretWeapon();
                    break;
                }
                case EWeaponType.TNT:
                {
                    model = new TntWeapon();
                    break;
                }
                case EWeaponType.Bow:
                {
                    model = new BowWeapon();
                    break;
                }
            }

            if (model != null)
            {
                // Initialization must come first, because ApplyModifiers reads ProjectileContext
                // and _contextDispersion, which InitWithContext sets.
                model.InitWithContextMain(context);
                model.ApplyModifiers(saveData);
            }

            return model;
        }

        /// <summary>
        /// Uses an empty ItemSaveData, so the weapon gets whatever quality and modifiers a default
        /// save data carries.
        /// </summary>
        protected override Weapon InternalCreateModel(WeaponContext context)
        {
            var saveData = new ItemSaveData();
            return InternalCreateModel(context, saveData);
        }


        /// <summary>
        /// On success it moves the parent transform to the weapon's position and activates it, then
        /// shows or hides the view itself to match weapon.Active.
        /// </summary>
        public WeaponView CreateWeaponVC(Weapon weapon)
        {
            WeaponView view;
            WeaponController controller;
            if (CreateViewController(weapon, out view, out controller))
            {
                view.transform.parent.position = weapon.Position;
                view.transform.parent.gameObject.SetActive(true);
                view.gameObject.SetActive(weapon.Active);
            }

            return view;
        }

        /// <summary>
        /// Finds the holder by itemTypeUID; if none exists it logs an error and returns null. The
        /// created weapon is registered with the item manager unless its Id equals
        /// DefaultSecondaryWeaponId.
        /// </summary>
        public Weapon CreateWeaponItem(ItemSaveData saveData)
        {
            Weapon resultModel = null;

            var holder = ItemDataBase.GetItem<WeaponHolder, WeaponContext>(saveData.itemTypeUID);
            if (holder != null)
            {
                resultModel = Instance.CreateModel(holder.Context, saveData);
                resultModel.SetParentId(saveData.parentId);
                if (Game.itemManager != null && resultModel.Id != DefaultConstants.DefaultSecondaryWeaponId)
                {
                    Game.itemManager.RegisterItem(resultModel);
                }
            }
            else
            {
                UnityEngine.Debug.LogError("Could not create weapon with item ID : " + saveData.itemTypeUID);
            }
            return resultModel;
        }

        public Weapon CreateWeaponItem(ItemSelector item)
        {
            return CreateWeaponItem(new ItemSaveData(item));
        }
    }


    #endregion

    #region Check force reload

    /// <summary>
    /// ForceReload sets this flag and Reload clears it when a reload completes.
    /// </summary>
    public bool IsNeedForceReload { get; set; }

    public void ForceReload()
    {
        IsNeedForceReload = true;
    }

    #endregion


    /// <summary>
    /// Weapons take both the trader-skill discount and the amortization discount.
    /// </summary>
    public override EDiscountMask DiscountMask
    {
        get { return EDiscountMask.TraderSkill | EDiscountMask.Amortization; }
    }
}
