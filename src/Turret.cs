/*
 * Models a turret item that a crew operates: it builds its weapon, crew slots and reload pose from
 * a TurretContext, finds its targets and turns toward them, and spawns projectiles. The factories
 * run InitWithContext first. Init then places the turret on a carriage grid, binds the slot cells,
 * disables the cells it covers and picks the attack sectors it may use. SetTarget stores
 * ActualTarget and derives PositionTarget and DirectionTarget from it. ApplyDirection turns toward
 * DirectionTarget, and DoesNeedToShoot gates Shoot. Each Update recomputes Enabled from crew
 * validity and fire in the slots, and Enabled gates aiming, shooting and reloading.
 */
using UnityEngine;
using System.Collections.Generic;
using GOAP;
using Damage;
using Damage.ProjectileBlocks;

/// <summary>
/// Представляет тип турели.
/// </summary>
public class Turret : Item<TurretContext, Turret>, ITradeable, IInteractiveObject, ISlotsProvider, IManageableItem, ITargetable,
    IGridableItem, IItemable, IStackable, ICoursable, IDirectionProvider, IMovable, IPositionProvider
{
    #region Nested classes

    /// <summary>
    /// Values double as indices into Slots through GetSlotCell: HardWorker is 0 and Cannoneer is 1.
    /// On a turret with a single slot, both roles resolve to slot 0.
    /// </summary>
    public enum ESlotType
    {
        HardWorker,
        Cannoneer
    }

    public class Slot : BaseSlot
    {
        /// <summary>
        /// Copied from the slot context's angle during InitWithContext.
        /// </summary>
        public float angle;

        public override ECharacterBehavior Behavior
        {
            get { return ECharacterBehavior.TurretSupport; }
        }
    }
    #endregion  // Nested classes

    #region Actions

    /// <summary>
    /// InitWithContext sets State to Idle, and its setter is private.
    /// </summary>
    public enum ETurretState
    {
        Idle,
        RotateToReload,
        RotateToTarget,
        Shot,
        Reload
    }

    #endregion  // Actions

    /// <summary>
    /// Grows by dt each frame while the weapon is empty and RotateToReloadingPosition is on, and
    /// stops once it reaches baseAfterShootTime; with a base of 1 and dt 0.3 it reads 0.3, 0.6,
    /// 0.9, 1.2 and then stays. DoesNeedToRotate only heads for the reload pose after that delay.
    /// </summary>
    private float _afterShootTimer = 0f;
    public readonly float baseAfterShootTime = 1f;
    /// <summary>
    /// Set by CheckBeforeShot once the crew has been put into shot states for the pending shot, and
    /// cleared after a projectile spawns, so each new shot plays the crew states once.
    /// </summary>
    private bool _beforeShotComplete;
    /// <summary>
    /// True while the weapon has bullets and false while it is empty with a reload pose configured;
    /// it defaults to false until the first UpdateWeapon. It gates turning to and firing at
    /// ActualTarget.
    /// </summary>
    private bool _enableRotationToShot;
    private bool _enabled;
    /// <summary>
    /// IsInRange measures angle and distance from this point, half a unit above Position, rather
    /// than from the base.
    /// </summary>
    private readonly Vector3 _positionOffset = new Vector3(0.0f, 0.5f, 0f);
    #region Private fields

    // Смещение дула относительно корпуса.
    private Vector3 _baseCannonOffset;
    // Команды для панели действий.
    private List<IActionPanelCommand> _actionCommandsList;
    /// <summary>
    /// Kept from the context because reloadTarget can only be built in Init, once the install
    /// direction is known.
    /// </summary>
    private SlotContext reloadSlotContext;
    /// <summary>
    /// Built in Init only when RotateToReloadingPosition is set and the carriage exists; otherwise
    /// it stays null, which SetReloadTarget and DoesNeedToShoot test.
    /// </summary>
    private TargetInfo reloadTarget;
    #endregion  // Private fields

    #region Properties

    /// <summary>
    ///   Gets the turret actors provider.
    /// </summary>
    /// <value>The actors provider.</value>
    public ITurretActorsProvider TurretActorsProvider { get; set; }

    public BaseSlot[] Slots { get; private set; }

    public ETurretState State { get; private set; }

    /// <summary>
    /// Local offsets of the grid cells under the turret, rotated by InitialDirection around
    /// Position. InitSlots disables those cells and Unlock re-enables them, so both must see the
    /// same Position and InitialDirection to hit the same cells.
    /// </summary>
    private Vector3[] _lockPattern;
    private TargetInfo _actualTarget;
    private EItemType _turretType;

    /// <summary>
    /// Gets or sets the actual target.
    /// </summary>
    /// <value>The actual target.</value>
    public TargetInfo ActualTarget
    {
        get { return _actualTarget; }
        // Assigning does not refresh PositionTarget or DirectionTarget; UpdateTargets does that.
        set
        {
            _actualTarget = value;
        }
    }

    /// <summary>
    /// Rebuilt by UpdateTargets and SetReloadTarget and cleared by Reset. ApplyDirection
    /// dereferences it, so it must be set before the turret is rotated.
    /// </summary>
    public DirectionTarget DirectionTarget { get; private set; }

    /// <summary>
    /// Point used by IsAimed and DoesNeedToRotate. It is updated together with DirectionTarget, but
    /// Reset leaves it in place.
    /// </summary>
    public IPositionProvider PositionTarget { get; private set; }

    /// <summary>
    /// Starts as forward in InitWithContext and is replaced in Init. Slot placement and the lock
    /// pattern are rotated by it; AdjustRotation turns it together with _installDirection.
    /// </summary>
    public Vector3 InitialDirection { get; private set; }
    /// <summary>
    /// Mounting heading, set by InitTransform. IsInRange and the sector selection in Init measure
    /// the operating cone around it, and Reset and RechargeAmmo restore Direction to it.
    /// </summary>
    public Vector3 _installDirection { get; private set; }

    /// <summary>
    /// Gets the operating angle.
    /// </summary>
    /// <value>The operating angle.</value>
    public float OperatingAngle { get; private set; }

    /// <summary>
    /// Built in Init; GetAttackSectorData refreshes its position and direction and returns this
    /// same instance each time.
    /// </summary>
    private AttackSectorData _attackSectorData;
    /// <summary>
    /// Set only for a turret on a carriage with a found cell; when set, IsInRange also requires the
    /// cell's own sector test.
    /// </summary>
    private Cell _originCell;

    public Weapon Weapon { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether [rotate to reloading position].
    /// </summary>
    /// <value><c>true</c> if [rotate to reloading position]; otherwise, <c>false</c>.</value>
    public bool RotateToReloadingPosition { get; set; }

    /// <summary>
    /// ApplyDirection uses dt times this value as its turning budget for the frame.
    /// </summary>
    public float RotationSpeed { get; private set; } // масимальная скорость поворота турели, градус в сек

    /// <summary>
    /// Flattens Direction onto the horizontal plane and rotates the stored barrel offset to match,
    /// so the muzzle point follows the turret's yaw; Shoot adds the result to Position as the spawn
    /// point.
    /// </summary>
    public Vector3 CannonOffsetPosition // смещение дула покрше, c учетом поворота турели
    {
        get
        {
            var delta = new Vector3(Direction.x, 0f, Direction.z).normalized;
            return MathHelper.RotatePointAroundY(_baseCannonOffset, delta);
        }
    }

    /// <summary>
    /// Tolerance in degrees: IsAimed accepts, and DoesNeedToRotate stops turning, once the angle
    /// between Direction and the line to PositionTarget is at most this value.
    /// </summary>
    public float ActionAngle { get; private set; } // Всё, что ниже этого угла не даст турели заспавнить снаряд

    /// <summary>
    /// Same expression that Update writes into Enabled, evaluated without going through the setter.
    /// </summary>
    public bool EnabledInternal
    {
        get { return OperatorsAllowed && (FiredCell == null); }
    }

    // Включены ли мы.
    public bool Enabled
    {
        get { return _enabled; }

        // The equality check means ResetWeaponState runs only on a true-to-false transition;
        // Update assigns this every frame, so without it the weapon state would be reset each
        // frame while disabled.
        set
        {
            if (_enabled == value)
            {
                return;
            }

            _enabled = value;

            if (!_enabled)
            {
                ResetWeaponState(null);
            }
        }
    }

    // Определяет максимальное расстояние цели.
    public float ResponseRange { get; set; }

    #region Get objects from Grid
    // Определяет минимальное расстояние цели.
    public float MinResponseRange { get; set; }

    /// <summary>
    /// Необходимый навык турельщика для использования турели
    /// </summary>
    /// <value>The required turret skill level.</value>
    public int RequiredTurretSkillLevel { get; set; }

    /// <summary>
    /// Необходимый навык носильщика для использования турели
    /// </summary>
    /// <value>The required hardwork skill level.</value>
    public int RequiredHardworkSkillLevel { get; set; }
    #endregion

    public string RangeWeaponUri { get; private set; }

    // Прогресс перезарядки
    public float ReloadProgress
    {
        get
        {
            // Rounds missing from the magazine, capped by the reserve; with a base magazine of 5,
            // a current magazine of 0 and 3 reserve rounds, this gives 3.
            int temporaryMagazineSize = Weapon.BaseMagazineSize - Weapon.MagazineSize;
            if (temporaryMagazineSize > Weapon.TotalBullets)
                temporaryMagazineSize = Weapon.TotalBullets;
            // Reload time per round: the base reload time, divided by the crew skill coefficient
            // when a skills provider exists, then divided by the base magazine size.
            var temporaryReloadTime =
                (Weapon.BaseReloadTime / (Weapon.SkillsProvider == null
                    ? 1f
                    : Weapon.SkillsProvider.TurretSkill.WeaponReloadTimeCoefficient))/Weapon.BaseMagazineSize;
            // Example: base reload 10, coefficient 1, magazine 5, all 5 missing (2 per round) and
            // ReloadTime 4 give (10 − 10 + 4) / 10 = 0.4. A non-positive ReloadTime reports
            // complete.
            return Weapon.ReloadTime <= 0
                ? 1f
                : (Weapon.BaseReloadTime - temporaryReloadTime*temporaryMagazineSize + Weapon.ReloadTime)/
                  Weapon.BaseReloadTime;
        }
    }
    #endregion  // Properties

    #region Methods
    #region Alof

    /// <summary>
    /// Устанавливает следующтую цель для следования.
    /// </summary>
    /// <param name="target">Target.</param>
    public void SetFollowTarget(ITargeted target, bool isOutside = true)
    {
        // A null target or a weapon that cannot shoot leaves the current target untouched.
        // Otherwise the old target is dropped first, so an out-of-range request leaves the turret
        // with no target.
        if (target != null && Weapon.CanShot)
        {
            ActualTarget = null;
            if (IsInRange(target.Position))
            {
                ActualTarget = TurretTargetFactory.CreateFollowTarget(this, target, isOutside);
                UpdateTargets();
            }
        }
    }

    /// <summary>
    /// Устанавливает следующую неподвижную цель.
    /// </summary>
    /// <param name="target">Target.</param>
    public void SetStaticTarget(Vector3 target)
    {
        // Vector3.zero stands for "no target" here, so a point exactly at the world origin is
        // ignored.
        if ((target != Vector3.zero) && Weapon.CanShot)
        {
            ActualTarget = null;
            if (IsInRange(target))
            {
                ActualTarget = TurretTargetFactory.CreateStaticTarget(this, target);
                UpdateTargets();
            }
        }
    }

    /// <summary>
    /// Генерирует цель для турели
    /// </summary>
    /// <param name="target">Цель для следования, может быть null если задаем статическую цель</param>
    /// <param name="position">Позиция для статической цели, требуется только если target == null</param>
    /// <param name="isUserDefined">является ли данная цель заданной игроком</param>
    public void SetTarget(ITargeted target, Vector3 position = default(Vector3), bool isUserDefined = false)
    {
        var type = Weapon.WeaponType;
        // Cannon and howitzer turrets take a snapshot of the target's position as a static point.
        // A gatling follows the target, with a player-set target passed as not outside, and does
        // nothing for a null target. Other weapon types are ignored.
        switch (type)
        {
            case EWeaponType.CannonTurret:
            case EWeaponType.HowitzerTurret:
                SetStaticTarget(target == null ? position : target.Position);
                break;
            case EWeaponType.GatlingTurret:
                if (target != null)
                {
                    SetFollowTarget(target, !isUserDefined);
                }
                break;
        }
    }

    #endregion

    /// <summary>
    /// Сбрасывает состояние оружия если персонаж не стреляет из него
    /// </summary>
    public void ResetWeaponState(Character character)
    {
        Weapon weapon = Weapon;
        BaseState state = Weapon.PrimaryState;

        // A null character always forces the weapon to idle; otherwise it is reset only while it
        // is in one of the three turret shot states.
        if ((character == null)
            || (state.StateID == EState.HowitzerTurretShot)
            || (state.StateID == EState.GatlingTurretShot)
            || (state.StateID == EState.CannonTurretShot))
        {
            weapon.PrimaryState = BaseState.Factory.Idle;
        }
    }

    /// <summary>
    /// Обновляет системные таргеты турели
    /// </summary>
    public void UpdateTargets()
    {
        // The nested assignment sets PositionTarget first and then builds DirectionTarget toward
        // it. With an empty weapon or no target, the previous values are kept.
        if (Weapon.HasBullets && (ActualTarget != null))
        {
            DirectionTarget = new DirectionTarget(this, PositionTarget = ActualTarget.CreateTarget(this), ActionAngle);
        }
    }

    /// <summary>
    /// Перемещает пушку в тот угол, чтобы можно было взять патрон
    /// </summary>
    public void SetReloadTarget()
    {
        // Points the turret at the reload pose while leaving ActualTarget as it is.
        if (RotateToReloadingPosition && reloadTarget != null)
        {
            PositionTarget = reloadTarget;
            DirectionTarget = new DirectionTarget(this, reloadTarget, ActionAngle);
        }
    }

    #region ISlotsProvider

    /// <summary>
    ///   Возвращает еще не занятую ячейку
    /// </summary>
    /// <value>The empty slot cell.</value>
    public Cell EmptySlotCell
    {
        get
        {
            // A ParentId of -1 means the turret is not on a carriage, so there are no cells to
            // check.
            var id = ParentId;
            if (id != -1)
            {
                var carriage = Singleton<CarriageManager>.instance.GetById(id);
                // Returns the first slot, in Slots order, whose cell holds no character, or null
                // when all slots are taken.
                for (int i = 0; i < Slots.Length; i++)
                {
                    var slot = Slots[i];
                    var cell = carriage.GetCellForPos(slot.Position);
                    if (!cell.IsOccupiedByCharacter())
                    {
                        return cell;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    ///   Возвращает ячейку наиболее подходящую для данного рабочего
    /// </summary>
    /// <returns>The best empty cell for character.</returns>
    public Cell GetBestEmptyCellForCharacter(Character character)
    {
        var pId = ParentId;
        if (pId != -1)
        {
            var carriage = Singleton<CarriageManager>.instance.GetById(pId);

            var surviveSkillLevel = character.SurviveSkill.SkillLevel;
            var turretSkillLevel = character.TurretSkill.SkillLevel;

            // A stronger survive skill picks slot 0 (HardWorker); otherwise slot 1 (Cannoneer) is
            // picked, so survive 5 against turret 3 gives 0 and a tie gives 1. If that cell is
            // occupied, the first free slot is used instead.
            var i = surviveSkillLevel > turretSkillLevel ? 0 : 1;

            if (i >= Slots.Length)
            {
                i = 0;
            }

            var prefferedSlot = Slots[i];
            var preffCell = carriage.GetCellForPos(prefferedSlot.Position);
            if (!preffCell.IsOccupiedByCharacter())
            {
                return preffCell;
            }
            return EmptySlotCell;
        }
        return null;
    }

    /// <summary>
    ///   Возвращает занятую ячейку горящим персонажем
    /// </summary>
    /// <value>The empty slot cell.</value>
    public Cell FiredCell
    {
        get
        {
            // Returns the first slot cell on fire. A burning slot makes Update disable the turret
            // through EnabledInternal's condition.
            var id = ParentId;
            if (id != -1)
            {
                var carriage = Singleton<CarriageManager>.instance.GetById(id);
                for (int i = 0; i < Slots.Length; i++)
                {
                    var slot = Slots[i];
                    var cell = carriage.GetCellForPos(slot.Position);
                    if (cell.IsOccupiedByFire())
                    {
                        return cell;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    ///   Возвращает ближайшую ячейку в гриде курсируемого объекта, не занятую Персонажам
    /// </summary>
    /// <returns>The empty slot cell.</returns>
    public Cell NearestEmptySlotCell(Cell targetCell)
    {
        // Gives the first free slot in Slots order, the same as EmptySlotCell.
        return EmptySlotCell;
    }
    #endregion  // ISlotsProvider

    #region Private methods

    // поиск работника, который носит снаряды (в случае отсутствия турельщика)
    private Character HardWorker
    {
        get
        {
            var provider = TurretActorsProvider;

            // An attached actors provider takes precedence; without one, the character id stored
            // in the hard-worker slot's cell is looked up.
            return provider != null ? provider.GetHardWorker() : GetCharacter(ESlotType.HardWorker);
        }
    }

    // поиск турельшика
    private Character Cannoneer
    {
        get
        {
            var provider = TurretActorsProvider;

            // Same lookup as HardWorker, for the cannoneer slot.
            return provider != null ? provider.GetCannoneer() : GetCharacter(ESlotType.Cannoneer);
        }
    }

    protected override Turret InitWithContext(TurretContext context)
    {
        // The lock pattern is copied only in this overload; the weapon is created from the context
        // before delegating.
        _lockPattern = context.lockPattern;

        //Подсистема оружия
        var weapon = Weapon.Factory.Instance.CreateModel(context.WeaponContext);

        return InitWithContext(context, weapon);
    }

    protected Turret InitWithContext(TurretContext context, Weapon weapon)
    {
        InitItem(context);

        State = ETurretState.Idle;
        _turretType = context.turretType;
        // Response ranges come from the projectile's move block, not from the turret context.
        ResponseRange = weapon.ProjectileContext.moveBlockContext.maxDistance;
        MinResponseRange = weapon.ProjectileContext.moveBlockContext.minDistance;

        // _enabled starts false, so this assignment never reaches ResetWeaponState; that matters
        // because Weapon is only assigned further down.
        Enabled = context.enabled;

        ActionAngle = context.actionAngle;
        OperatingAngle = Mathf.Clamp(context.operatingAngle, 0f, 360f);
        RotationSpeed = context.rotationSpeed;

        RangeWeaponUri = context.weaponUri;

        RequiredTurretSkillLevel = context.requierdTurretSkill;
        RequiredHardworkSkillLevel = context.requierdHardworkSkill;

        // The barrel offset is rotated by angleOffset once here; CannonOffsetPosition later
        // applies the current heading on top of it.
        _baseCannonOffset = MathHelper.RotatePointAroundY(context.barrelGameObjectOffset, context.angleOffset);

        // не размещен на турели
        ParentId = -1;
        GridId = -1;

        reloadSlotContext = context.reloadTargetSlot;
        RotateToReloadingPosition = context.rotateToReloadingPosition;

        // Инициализируем слоты
        Slots = new Slot[context.slots.Length];
        // Slot positions start as local offsets; Init later turns them into world positions around
        // Position.
        for (int i = 0, e = context.slots.Length; i < e; i++)
        {
            var slotContext = context.slots[i];
            var slot = new Slot();
            slot.InitialOffset = slotContext.position;
            slot.Position = slotContext.position;
            slot.angle = slotContext.angle;
            slot.SkillKind = slotContext.slotSkillKind;
            Slots[i] = slot;
        }

        InitialDirection = Direction = Vector3.forward;

        Weapon = weapon;

        // Добавляем себя в менеджер слотов.
        if (Singleton<SlotManager>.instance != null)
        {
            Singleton<SlotManager>.instance.AddSlotsProvider(this);
        }

        return this;
    }

    public override EItemType Type
    {
        get { return _turretType; }
    }

    #region ITradeable Members

    public override bool IsInContainer
    {
        get { return false; }
    }

    #endregion
    #endregion  // Private methods
    #endregion  // Methods

    #region BaseItem implementation

    #region IGridableItem Members

    /// <summary>
    /// Set to the gridUID passed to Init; -1 until then.
    /// </summary>
    public int GridId { get; set; }

    #endregion

    #endregion  // BaseItem implementation

    #region IGridableItem implementation

    public bool HasView
    {
        get { return false; }
    }

    public CellPositionContext CellPosition { get; set; }

    #endregion

    #region IItemInfoProvider implementation

    /// <summary>
    /// Builds the detailed stat lines in a fixed order: damage, range, reload, clip size, max
    /// clips, speed and accuracy.
    /// </summary>
    protected override List<ItemInfo> GetItemInfoInternal()
    {
        var itemsInfo = new List<ItemInfo>();

        var weaponSkill = Weapon.WeaponSkill;

        // урон
        var f1 = Weapon.BaseDamage * (weaponSkill == null ? 1f : weaponSkill.DamageCoefficient);
        var s1 = f1.ToString("F1");

        var f2 = Weapon.MaxDistance;
        var s2 = f2.ToString("F1");

        var f3 = Weapon.BaseReloadTime;
        var s3 = f3.ToString("F1");

        var f4 = Weapon.BaseShotTime;
        var s4 = f4.ToString("F1");

        var i1 = Weapon.BaseMagazineSize;
        var s5 = i1.ToString();

        var i2 = Weapon.MaxBullets;
        var s6 = i2.ToString();

        // формула для дисперсии
        var f5 = BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.maxDispersion;
        // Accuracy is the share of the maximum dispersion that the weapon avoids: a maximum of 10
        // and a sector of 2.5 give "75.0".
        var DispersionCorrection = ((f5 - Weapon.DispersionSector) / f5 * 100f).ToString("F1");

        itemsInfo.Add(new ItemInfo("DAMAGE".Localize(), s1, ItemInfo.Type.Basic));
        itemsInfo.Add(new ItemInfo("RANGE".Localize(), s2 + "m".Localize(ELCategory.PhysUnits), ItemInfo.Type.Basic));
        itemsInfo.Add(new ItemInfo("RELOAD".Localize(), s3 + "s".Localize(ELCategory.PhysUnits), ItemInfo.Type.Basic));
        itemsInfo.Add(new ItemInfo("CLIP SIZE".Localize(), s5, ItemInfo.Type.Basic));
        itemsInfo.Add(new ItemInfo("MAX CLIPS".Localize(), s6, ItemInfo.Type.Basic));
        itemsInfo.Add(new ItemInfo("SPEED".Localize(), s4, ItemInfo.Type.Basic));
        itemsInfo.Add(new ItemInfo("ACCURACY".Localize(), DispersionCorrection + " %", ItemInfo.Type.Basic));

        return itemsInfo;
    }

/// <summary>
/// Compact variant of GetItemInfoInternal that shows a shot rate instead of a shot time and formats
/// accuracy through UIHelper.
/// </summary>
public List<ItemInfoShort> GetItemInfoShortInternal()
    {
        var itemInfo = new List<ItemInfoShort>();

        var weaponSkill = Weapon.WeaponSkill;

        // урон
        var damage = Weapon.BaseDamage * (weaponSkill == null ? 1f : weaponSkill.DamageCoefficient);

        var range = Weapon.MaxDistance;

        var time = Weapon.BaseReloadTime;

        var shootTime = Weapon.BaseShotTime;

        // Rate is shots per second: a shot time of 0.5 gives 2.0; a zero shot time shows 0 rather
        // than dividing.
        var shootSpeed = shootTime.IsNotZero() ? 1f / shootTime: 0f;

        var clipSize = Weapon.BaseMagazineSize;

        var maxClips = Weapon.MaxBullets;

        var dispersionSector = BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.maxDispersion;

        // A fraction here, not a percentage; PercentToString does the formatting.
        var accuracy = (dispersionSector - Weapon.DispersionSector) / dispersionSector;

        var header = "DAMAGE".Localize();
        var value = damage.ToString("F1");
        itemInfo.Add(new ItemInfoShort(header, value));
        header = "RANGE".Localize();
        value = range.ToString("F1") + UIHelper.Space + "m".Localize(ELCategory.PhysUnits);
        itemInfo.Add(new ItemInfoShort(header, value));
        header = "RELOAD".Localize();
        value = time.ToString("F1") + UIHelper.Space + "s".Localize(ELCategory.PhysUnits);
        itemInfo.Add(new ItemInfoShort(header, value));
        header = "CLIP SIZE".Localize();
        value = clipSize.ToString();
        itemInfo.Add(new ItemInfoShort(header, value));
        header = "MAX CLIPS".Localize();
        value = maxClips.ToString();
        itemInfo.Add(new ItemInfoShort(header, value));
        header = "SHOOT TIME".Localize();
        value = shootSpeed.ToString("F1") + UIHelper.Space + "/" + UIHelper.Space + "s".Localize(ELCategory.PhysUnits);
        itemInfo.Add(new ItemInfoShort(header, value));
        header = "ACCURACY".Localize();
        value = UIHelper.PercentToString(accuracy, true);
        itemInfo.Add(new ItemInfoShort(header, value));
        return itemInfo;
    }

    /// <summary>
    /// Используемые скидки для данного предмета.
    /// </summary>
    /// <value>The discount mask.</value>
    public override EDiscountMask DiscountMask
    {
        get { return EDiscountMask.TraderSkill | EDiscountMask.Amortization; }
    }

    public override bool IsStackable
    {
        get { return false; }
    }
    #endregion

    #region IItem ITradeable implementation

    /// <summary>
    /// Инициализирует позицию и поворот
    /// </summary>
    public void InitTransform(Vector3 position, Vector3 initialDirection)
    {
        // Direction and _installDirection are set here, while InitialDirection is left to the
        // caller.
        Position = position;
        _installDirection = Direction = initialDirection;
    }

    public void Init(Vector3 position, Vector3 initialDirection, Grid grid, int gridUID)
    {
        // The grid ids are set before InitSlots because the slots copy ParentId.
        ParentId = grid.Id;
        GridId = gridUID;

        InitTransform(position, initialDirection);
        // InitialDirection must be set before InitSlots, which rotates the lock pattern by it.
        InitialDirection = initialDirection;

        var tCell = grid.GetCellForPos(position, false);
        CellPosition = new CellPositionContext(tCell);

        InitSlots(grid);

        // The reload heading is the reload slot's offset rotated by the install direction and
        // flattened.
        if (RotateToReloadingPosition && (ParentId >= 0))
        {
            var reloadSlot = new Slot();

            reloadSlot.InitialOffset = reloadSlotContext.position;
            reloadSlot.Position = reloadSlotContext.position;

            var carriage = Singleton<CarriageManager>.instance.GetById(ParentId);
            var v = Quaternion.LookRotation(initialDirection) * reloadSlot.InitialOffset;
            v.y = 0;
            if (carriage != null)
            {
                reloadTarget = new TargetInfo(carriage, v.normalized, 50f);
            }
        }

        if (Slots.Length > 0)
        {
            for (var i = 0; i < Slots.Length; i++)
            {
                // Skipped for a zero direction, for which LookRotation has no defined rotation.
                if (InitialDirection.sqrMagnitude > 0f)
                {
                    Slots[i].Position = Position + Quaternion.LookRotation(initialDirection) * Slots[i].InitialOffset;
                }
            }
        }

        _attackSectorData = new AttackSectorData();
        _attackSectorData.range = ResponseRange;
        // On a carriage, each cell sector is kept when its midpoint direction lies within half of
        // OperatingAngle of the install heading; with an OperatingAngle of 180, a midpoint 45
        // degrees off is kept because 45 ≤ 90.
        if (ParentId > -1)
        {
            if (tCell != null)
            {
                var sectorsList = new List<AttackSector>();
                for (int i = 0; i < tCell.attackSectors.Length; i++)
                {
                    var s = tCell.attackSectors[i];
                    var sectionStartAngle = (s.startAngle + s.endAngle)/2;
                    var sectorStart = MathHelper.YawToDirection(sectionStartAngle);
                    sectorStart.y = 0;
                    var angle = Vector3.Angle(sectorStart.normalized, _installDirection);
                    var check = (OperatingAngle/2) >= angle;
                    if (check)
                    {
                        sectorsList.Add(s);
                    }
                }
                _originCell = tCell;
                _attackSectorData.attackSectors = sectorsList.ToArray();
            }
        }
        else
        {
            // Off a carriage, a single 0–360 sector is used.
            _attackSectorData.attackSectors = new AttackSector[]
            {new AttackSector(0, 360, MinResponseRange, MinResponseRange)};
        }
        // Commands are recreated on every Init, so calling Init again replaces the earlier ones.
        _actionCommandsList = new List<IActionPanelCommand>();
        _actionCommandsList.Add(new TurretAttackCommand(this));
        _actionCommandsList.Add(new TurretReloadCommand(this));
    }

    public void Reset()
    {
        // Restores the install heading and drops both targets. A weapon that is reloading is given
        // the full base reload time again.
        Direction = _installDirection;
        if ((Weapon != null) && Weapon.IsReloading())
        {
            Weapon.Reload(Weapon.BaseReloadTime);
        }
        ActualTarget = null;
        DirectionTarget = null;
    }

    /// <summary>
    /// Привязывает турель к гриду у вагона и блокирует ячейки
    /// </summary>
    /// <param name="grid">вагон на котором расположена</param>
    private void InitSlots(Grid grid)
    {
        // With a null grid, neither slot binding nor cell locking happens.
        if (grid != null)
        {
            foreach (var slot in Slots)
            {
                var cell = grid.GetCellForPos(slot.Position, false);
                slot.Row = cell.row;
                slot.Column = cell.column;
                slot.ParentId = ParentId;
            }

            // Блокируем весь остальной грид занимаемый турелью.
            for (int i = 0; i < _lockPattern.Length; i++)
            {
                var lockPos = _lockPattern[i];
                var cell = grid.GetCellForPos(Position + Quaternion.LookRotation(InitialDirection) * lockPos, false);
                if (cell != null)
                {
                    // Блокируем и устанавливаем признак что находится под турелью.
                    cell.cellType |= ECellType.Disabled;
                }
            }
        }
    }

    /// <summary>
    /// Разблокирует ячейки грида если они перекрыты турелью
    /// </summary>
    /// <param name="grid">Сетка, на которй привязана турель</param>
    public void Unlock(Grid grid)
    {
        for (int i = 0; i < _lockPattern.Length; i++)
        {
            var lockPos = _lockPattern[i];
            var cell = grid.GetCellForPos(Position + Quaternion.LookRotation(InitialDirection) * lockPos, false);
            // Subtracting is applied only when the flag is present; subtracting an absent flag
            // would change other bits.
            if (cell != null && ((cell.cellType & ECellType.Disabled) > 0))
            {
                cell.cellType -= ECellType.Disabled;
            }
        }
    }

    /// <summary>
    ///   Смещает позицию слотов и турели
    /// </summary>
    /// <param name="offset">Offset.</param>
    public void AdjustPosition(Vector3 offset)
    {
        // Slot world positions are rebuilt from their local offsets around the new Position, using
        // the install heading.
        Position += offset;
        for (int i = 0; i < Slots.Length; i++)
        {
            if (InitialDirection.sqrMagnitude > 0f)
            {
                Slots[i].Position = Position + Quaternion.LookRotation(_installDirection)*Slots[i].InitialOffset;
            }
        }
    }

    /// <summary>
    ///   Смещает поворот слотов и турели
    /// </summary>
    /// <param name="rotation">Rotation.</param>
    public void AdjustRotation(Vector3 parentPos, Quaternion rotation)
    {
        // Rotates both headings, the position around parentPos and the current Direction by the
        // same rotation; cannon turrets also forward it to BlockProjectileManager.
        InitialDirection = rotation*InitialDirection;
        _installDirection = rotation*_installDirection;
        //И положение найдем, повернув на тот же угол
        var relativePos = Position - parentPos;
        Position = rotation*relativePos + parentPos;
        //Будем так же учитывать поворот в направлении
        Direction = rotation * Direction;

        if (Weapon.WeaponType == EWeaponType.CannonTurret && Singleton<BlockProjectileManager>.instance != null)
            Singleton<BlockProjectileManager>.instance.AdjustRotation(this, parentPos, rotation);
    }

    /// <summary>
    ///   Определяет, находится ли персонаж в слотах этой турели
    /// </summary>
    /// <returns><c>true</c>, если character in was ised, <c>false</c> otherwise.</returns>
    /// <param name="character">персонаж</param>
    public bool IsCharacterIn(Character character)
    {
        // True when any slot cell is occupied by this exact character.
        var carriage = Singleton<CarriageManager>.instance.GetById(ParentId);
        for (int i = 0; i < Slots.Length; i++)
        {
            var slot = Slots[i];
            var cell = carriage.GetCellForPos(slot.Position);
            if (cell.IsOccupied(character))
                return true;
        }
        return false;
    }

    /// <summary>
    ///   Проверяет, можно ли поставить сюда заданного персонажа в зависимости от навыков
    /// </summary>
    /// <returns><c>true</c>, если allow operator was checked, <c>false</c> otherwise.</returns>
    /// <param name="character">Character.</param>
    public bool CheckAllowOperator(Character character)
    {
        // Allowed when the character meets one role's skill requirement and that role's slot is
        // free; for example, turret skill 3 against a requirement of 2, with a free cannoneer
        // slot, passes even when the hard-work check fails.
        return (RequiredHardworkSkillLevel <= character.SurviveSkill.SkillLevel
                && !GetSlotCell(ESlotType.HardWorker).IsOccupiedByCharacter())
               || (RequiredTurretSkillLevel <= character.TurretSkill.SkillLevel
                   && !GetSlotCell(ESlotType.Cannoneer).IsOccupiedByCharacter());
    }

    /// <summary>
    ///   Проверяет, можно ли данных людей на эти должности, чтобы у них хватало навыков и они были на той же стороне фронта (свои или чужие)
    /// </summary>
    /// <returns><c>true</c>, если allow operator was checked, <c>false</c> otherwise.</returns>
    public bool OperatorsAllowed
    {
        get
        {
            var cannoneer = Cannoneer;
            var hardWorker = HardWorker;

            // A valid cannoneer is bound to this turret and skilled enough, and its side matches
            // placement: a friendly on a carriage, an enemy off it.
            var cheakCannoneer = (cannoneer != null) && ReferenceEquals(cannoneer.Turret, this) &&
                                 cannoneer.TurretSkill.SkillLevel >= RequiredTurretSkillLevel &&
                                 ((ParentId > -1 && !cannoneer.IsEnemy) || (ParentId <= -1 && cannoneer.IsEnemy));
            // When one character fills both roles, only the cannoneer check decides.
            if (ReferenceEquals(cannoneer, hardWorker))
            {
                // Возможно, все окажутся не нужны - например, в случае подствольного миномета.
                return cheakCannoneer;
            }

            var cheakHardWorker = (hardWorker != null) && ReferenceEquals(hardWorker.Turret, this) &&
                                  hardWorker.SurviveSkill.SkillLevel >= RequiredHardworkSkillLevel &&
                                  ((ParentId > -1 && !hardWorker.IsEnemy) || (ParentId <= -1 && hardWorker.IsEnemy));
            return cheakHardWorker && cheakCannoneer;
        }
    }

    /// <summary>
    /// Обновляет информацию о работниках турели
    /// </summary>
    /// <returns><c>true</c> если данные не изменились и перепривязка работников не потребовалась, иначе false.</returns>
    public bool UpdateCharacters()
    {
        // Если кто-то изменил роли, то просим их переинициализировать турели.
        var unchanged = ((HardWorker != null) && (Cannoneer != null)) && (((HardWorker.Turret == this)
                                                                  && (Cannoneer.Turret == this)));
        if (!unchanged && HardWorker != null && Cannoneer != null)
        {
            HardWorker.Turret = this;
            Cannoneer.Turret = this;
        }
        return unchanged;
    }

    /// <summary>
    /// Required manual recharge
    /// </summary>
    public bool IsNeedRecharge
    {
        get
        {
            // For example, with a magazine of 5 and a maximum of 20, a full magazine and 14
            // reserve rounds need a recharge because 14 < 15.
            return ((Weapon.MagazineSize < Weapon.BaseMagazineSize) ||
                    (Weapon.TotalBullets < Weapon.MaxBullets - Weapon.BaseMagazineSize));
        }
    }

    /// <summary>
    /// Recharge the current charge and ammo boxes to full avaliable
    /// </summary>
    public void RechargeAmmo()
    {
        // Besides refilling, the heading returns to the install direction and the reload timer is
        // cleared.
        Weapon.RechargeFullAmmo();
        Direction = _installDirection;
        Weapon.ReloadTime = 0f;
    }

    private void UpdateWeapon(float dt)
    {
        // ShotDelay counts down on every enabled frame and may go below zero; DoesNeedToShoot
        // waits for it to reach zero or less.
        Weapon.ShotDelay -= dt;

        if (!Weapon.HasBullets)
        {
            if (RotateToReloadingPosition)
            {
                _enableRotationToShot = false;
                if (_afterShootTimer < baseAfterShootTime)
                    _afterShootTimer += dt;
            }
        }
        else
        {
            _enableRotationToShot = true;
            _afterShootTimer = 0f;
        }
    }

    // нужно ли перезаражать пушку
    public bool IsAbleToReload()
    {
        var weapon = Weapon;

        // Requires an enabled turret, an empty magazine or a forced reload, and a weapon that can
        // reload.
        return Enabled && ((!weapon.HasBullets) || weapon.IsNeedForceReload) && weapon.CanReload;
    }

    public bool IsAbleToAim()
    {
        var target = ActualTarget;

        // True when the turret has ammunition but no usable target: none, disabled or out of
        // range.
        return Weapon.HasBullets
               && ((target == null) || !target.Enabled || !IsInRange(target.Position));
    }

    public bool IsAbleToShoot()
    {
        return Enabled && Weapon.HasBullets;
    }

    /// <summary>
    /// Вращает турель
    /// </summary>
    /// <returns>Затраченное на вращение время</returns>
    public float ApplyDirection(float dt)
    {
        // The frame's turning budget in degrees; Advance receives it by reference, and whatever
        // remains afterwards decides the return value.
        var leave = dt * RotationSpeed;
        float velosity = leave;
        var directionTarget = DirectionTarget;

        if (Weapon.WeaponType == EWeaponType.GatlingTurret)
        {
            Direction = directionTarget.Advance(ref leave, false);
        }
        else
        {
            // Non-gatling turrets make a first Advance pass with the flag true, then spend any
            // remaining budget in a second pass with it false.
            Direction = directionTarget.Advance(ref leave, true);
            if (leave > 0f)
            {
                Direction = directionTarget.Advance(ref leave, false);
            }
        }

        // Returns the share of dt matching the budget left: speed 20 and dt 0.1 give 2 degrees,
        // and 0.5 left gives 0.025. A zero RotationSpeed leaves nothing, which avoids dividing by
        // zero.
        return leave.AreFloatsNotEqual(0f) ? leave / velosity * dt : 0f;
    }

    public bool DoesNeedToRotate()
    {
        if (Enabled)
        {
            // Turning is needed either toward a live in-range target while shooting is allowed, or
            // toward the reload pose once an empty weapon has waited baseAfterShootTime; in both
            // cases only while off by more than ActionAngle.
            if (((ActualTarget != null)
                 && ActualTarget.Enabled
                 && _enableRotationToShot
                 && IsInRange(ActualTarget.Position))
                || (RotateToReloadingPosition
                    && (!Weapon.HasBullets)
                    && (_afterShootTimer >= baseAfterShootTime)))
            {
                return Vector3.Angle((PositionTarget.Position - Position).normalized, Direction)
                       > ActionAngle;
            }
        }
        return false;
    }

    public bool DoesNeedToShoot()
    {
        // A cannon turret does not fire while its ActualTarget is the reload target object.
        var checkReloadSlot = true;
        if(Weapon.WeaponType == EWeaponType.CannonTurret)
            checkReloadSlot = (reloadTarget!=null && ActualTarget != reloadTarget) || reloadTarget == null;

        return (Enabled)
        && ActualTarget != null
        && checkReloadSlot
        && ActualTarget.Enabled
        && _enableRotationToShot
        && IsInRange(ActualTarget.Position)
        && Weapon.HasBullets
        && (Weapon.ShotDelay <= 0f)
        && IsAimed();
    }

    /// <summary>
    ///   Возвращает, стоит ли мы правильно
    /// </summary>
    public bool IsAimed()
    {
        // False when there is no PositionTarget, so the turret never counts as aimed without one.
        return (PositionTarget != null)
               && (Vector3.Angle((PositionTarget.Position - Position).normalized, Direction) <= ActionAngle);
    }

    /// <summary>
    /// Turret do the shot
    /// </summary>
    public float Shoot(float dt)
    {
        var toReloadPos = 0f;

        // A cannoneer must be present; it is dereferenced below without a check.
        var soldier = Cannoneer;

        // нужно, чтобы могли урон наносить
        Weapon.SkillsProvider = soldier;
        Weapon.ParentId = soldier.Id;

        CheckBeforeShot(Weapon.ShotDelay);

        BlockProjectile projectile;
        toReloadPos = Weapon.Shoot(dt, Position + CannonOffsetPosition, Direction,out projectile, soldier.AttackMask);

        // A positive result means a projectile was spawned; it is tagged with this turret's id,
        // and CheckBeforeShot is re-armed for the next shot.
        if (toReloadPos > 0f)
        {
            projectile.OnDestructProjectile += OnProjectileDestruct;
            projectile.ParentId = Id;
            projectile.EffectBlock.ParentId = Id;
            _beforeShotComplete = false;
        }

        return toReloadPos;
    }

    public override void Update(float dt)
    {
        // Такой подход позволит подгрузить состояние сразу же после установки персонажей в слоты
        Enabled = OperatorsAllowed && FiredCell == null;

        if (Enabled)
        {
            //турель ставим в получение патронов только тогда, когда он не стреляет
            UpdateWeapon(dt);

            var isAimed = IsAimed();

            // This branch runs for a live, in-range, aimed target with an empty magazine.
            if ((ActualTarget != null)
                && ActualTarget.Enabled
                && IsInRange(ActualTarget.Position)
                && isAimed
                && !Weapon.HasBullets)
            {
                // Without a reload pose, cannons and howitzers disable the target while gatlings
                // drop it and reset the weapon; with a reload pose configured, the turret is sent
                // to that pose instead.
                if (_enableRotationToShot)
                {
                    switch (Weapon.WeaponType)
                    {
                        case EWeaponType.CannonTurret:
                        case EWeaponType.HowitzerTurret:
                            ActualTarget.Enabled = false;
                            break;
                        case EWeaponType.GatlingTurret:
                            ActualTarget = null;
                            ResetWeaponState(null);
                            break;
                    }
                }
                else if (RotateToReloadingPosition)
                {
                    SetReloadTarget();
                }
            }
        } //Enabled
    }

    private void CheckBeforeShot(float shotDelay)
    {
        // Runs once per shot, as soon as the remaining delay is 0.25 or less: the cannoneer gets
        // the weapon's shot state and faces the turret, and on cannons and howitzers the hard
        // worker gets the second shot state.
        if ((shotDelay <= 0.25f) && (_beforeShotComplete == false))
        {
            var soldier = Cannoneer;
            if (soldier != null)
            {
                soldier.PrimaryState = Weapon.ShotState;
                soldier.Direction = (Position - soldier.Position).normalized;
                switch (Weapon.WeaponType)
                {
                    case EWeaponType.CannonTurret:
                    case EWeaponType.HowitzerTurret:
                        if (HardWorker != null)
                        {
                            HardWorker.PrimaryState = Weapon.SecondShotState;
                        }
                        break;
                }
            }

            _beforeShotComplete = true;
        }
    }

    private void OnProjectileDestruct()
    {
        // Cannon and howitzer turrets drop their target when their projectile is destroyed, so
        // each target is fired on once; gatlings keep tracking theirs.
        switch (Weapon.WeaponType)
        {
            case EWeaponType.CannonTurret: 
            case EWeaponType.HowitzerTurret:
                ActualTarget = null;
                break;
        }
    }
    #endregion  // IItem ITradeable implementation
    #region SectorAttack


    /// <summary>
    /// Проверяем, находится ли цель в зоне доступности турели
    /// </summary>
    /// <param name="position">Позиция</param>
    /// <returns></returns>
    public bool IsInRange(Vector3 position)
    {
        // The direction is flattened, so only yaw counts against half of OperatingAngle; then the
        // distance must lie strictly between the minimum and maximum ranges.
        var direction = (position - (Position + _positionOffset)).normalized;
        direction.y = 0;
        var angle = Vector3.Angle(direction.normalized, _installDirection);
        var check = (OperatingAngle / 2) >= angle;
        if (!check) 
            return false;

        var pos = (Position + _positionOffset);
        var sqrDist = (pos - position).sqrMagnitude;
        var minDist = MinResponseRange;
        var maxDist = ResponseRange;
        var cehckRange = sqrDist > (minDist*minDist) && sqrDist < (maxDist*maxDist);
        // On a carriage with a known origin cell, the cell's sector test must also pass.
        if (ParentId > -1 && _originCell != null)
        {
            return _originCell.IsInSector(position, false) && cehckRange;
        }
        return cehckRange;
    }

    #endregion  // SectorAttack

    /// <summary>
    /// Roles are flags, so one character filling both slots gets HardWorker and Cannoneer together.
    /// </summary>
    public ETurretCharacterRole GetCharacterRole(Character character)
    {
        var role = ETurretCharacterRole.None;
        if (ReferenceEquals(character, HardWorker))
        {
            role |= ETurretCharacterRole.HardWorker;
        }
        if (ReferenceEquals(character, Cannoneer))
        {
            role |= ETurretCharacterRole.Cannoneer;
        }
        return role;
    }

    public List<IActionPanelCommand> ActionCommands { get { return _actionCommandsList; } }

    public AttackSectorData GetAttackSectorData()
    {
        // The origin cell's direction is used when present, otherwise the install heading;
        // Position is refreshed on every call.
        _attackSectorData.direction = (_originCell!=null)? _originCell.Direction : _installDirection;
        _attackSectorData.position = Position;
        return _attackSectorData;
    }

    public Character GetCharacter(ESlotType slotInd)
    {
        var slotCell = GetSlotCell(slotInd);
        // The character id stored in the slot's cell is looked up in CharacterManager.
        var character = Singleton<CharacterManager>.instance.GetById(slotCell.CharacterId);
        return character;
    }

    private Cell GetSlotCell(ESlotType slotInd)
    {
        // A role index beyond the slot count falls back to slot 0.
        var index = (int) slotInd;
        if (index >= Slots.Length)
        {
            index = 0;
        }
        var slot = Slots[index];
        var carriage = Singleton<CarriageManager>.instance.GetById(ParentId);
        var cell = carriage.GetCellForPos(slot.Position);
        return cell;
    }

    #region Factory

    /// <summary>
    /// Both factories build the model the same way and differ only in controller type; for loaded
    /// items, saved modifiers are applied after initialization.
    /// </summary>
    public class Factory : BaseFactory<Turret, TurretView, TurretController, TurretContext, TurretContextHolder, Turret.Factory>
    {
        protected override Turret InternalCreateModel(TurretContext context)
        {
            return new Turret().InitWithContextMain(context);
        }

        protected override Turret InternalCreateModel(TurretContext context, ItemSaveData savedata)
        {
            var item = new Turret();
            item.InitWithContextMain(context);
            item.ApplyModifiers(savedata);
            return item;
        }
    }

    public class BigTurretFactory : BaseFactory<Turret, TurretView, BigTurretController, TurretContext, TurretContextHolder, Turret.BigTurretFactory>
    {
        protected override Turret InternalCreateModel(TurretContext context)
        {
            return new Turret().InitWithContextMain(context);
        }

        protected override Turret InternalCreateModel(TurretContext context, ItemSaveData savedata)
        {
            var item = new Turret();
            item.InitWithContextMain(context);
            item.ApplyModifiers(savedata);
            return item;
        }
    }

    #endregion

    #region ISlotsProvider implementation

    /// <summary>
    /// Explicit implementation that exposes the carriage id through the interface.
    /// </summary>
    int ISlotsProvider.ParentId { get { return ParentId; } }

    #endregion
}
