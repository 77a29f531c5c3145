/*
 * Models one game character: attributes, hit points, stamina and morale, two weapon slots, skills,
 * perks, potions and boosters, plus the timed actions a planner runs on it. Creation goes through
 * the nested Factory and InitWithContext; ApplyPerson and ApplyModifiers then overwrite the result
 * with saved person data. Each base attribute setter runs an Update method that recomputes derived
 * values such as BaseHp, BaseMorale, stamina, evasion and the weapon coefficients, keeping the
 * current fraction of HP, stamina and morale. Most action methods take a time step dt and return
 * the part of it they did not use, so a caller can chain several actions within one frame. Update
 * runs once per frame and advances morale, the ability cooldown, potions, stamina, the primary
 * weapon slot and booster lifetimes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GOAP;

/// <summary>
/// The model class. TypedModel supplies Id, ParentId, Name, Position, Direction and the primary and
/// secondary states used throughout. The many interfaces let projectiles, effects, mini-games,
/// turrets and carriages reach the character through narrow views.
/// </summary>
public class Character : TypedModel<CharacterContext, Character>, 
	IWeaponSkillProvider, ICharacterProperteable, IDamageable, IFixable, IAttackable, IFlammable, IRepairKitProvider, ITargeted, IInteractableVisitor, IMiniGameDataHoldable, ICoursable, IDirectionProvider, IPositionProvider, IMovable, IExperienceReceiver, IAttachable
{
    /// <summary>
    /// Sentinel meaning "none" for SlotId, TacticalPointId, TargetId and DoctorId, and the value
    /// UpdateAssignation tests for when no carriage can take the character.
    /// </summary>
    public const int InvalidTarget = -1;

    /// <summary>
    /// Shared by CoalCollectFromTenderSpeed and LoadToFireboxSpeed, so collecting and loading coal
    /// run at the same rate; for example a HardWorkSpeed of 2 moves 30 units of coal mass per
    /// second.
    /// </summary>
    const int CoalLoadUnloadSpeedMultiplier = 15;
    public const float MoraleToEnterTrainFrom = 0.8f;
    /// <summary>
    /// ShouldAttack compares relative morale (Morale / BaseMorale) against this value. A character
    /// between this and MoraleToRetreatFrom stays in battle but stops attacking.
    /// </summary>
    public const float MoraleToStopAttackFrom = 0.4f;
    /// <summary>
    /// ShouldStayInBattle's threshold; below 20% of BaseMorale the character should leave the
    /// fight.
    /// </summary>
    public const float MoraleToRetreatFrom = 0.2f;

    /// <summary>
    /// Keys passed to Localize for the labels of the attribute tooltip rows built further down; the
    /// same key serves a row in both the current-value list and the comparison list.
    /// </summary>
    const string ReloadTimeString = "WEAPON RELOAD SPEED";
    const string MeleeWeaponDamageString = "MELEE WEAPON DAMAGE BONUS";
    const string ThrowDistanceString = "THROWING RANGE BONUS";
    const string WeaponCriticalChanceString = "WEAPON CRITICAL CHANCE";
    const string SkillSlotsCountString = "SKILL SLOTS COUNT";
    /// <summary>
    /// Caption keys for the three attribute tooltips; each is localized and shown as the first,
    /// caption-typed row.
    /// </summary>
    const string StrengthDescriptionString = "Higher strength increase characters HP, melee damage, range of throwing and decrease cannon reload time.";
    const string AgilityDescriptionString = "Reduce range weapon reload time, increase evasion and locomotive driving.";
    const string IntellectDescriptionString = "Intellect increase received experience amount, increase healing and train repair.";
    /// <summary>
    /// ProceedConsuming adds up dt until it exceeds this many seconds before it applies the queued
    /// potion, and hands back the surplus.
    /// </summary>
    const float PotionConsumeTime = 2f;
    const float TimerMax = 1f;

    /// <summary>
    /// Raised by the IsEnemy setter after AttackMask has been rebuilt, so subscribers read the new
    /// side and mask.
    /// </summary>
    public event Action OnChangeAffiliation;
    /// <summary>
    /// Raised by Say with the text and how long to show it; CheckUsing uses it for the random usage
    /// phrase linked to an item.
    /// </summary>
    public event Action<string, float> OnSay;

    /// <summary>
    /// Static readonly, so these colors are read from the weapon context once, when the type is
    /// initialized; later changes to that context do not reach these fields.
    /// </summary>
    private static readonly Color positiveColor = SpecialModifiersWeapon.Context.skillPositiveColor;
    private static readonly Color negativeColor = SpecialModifiersWeapon.Context.skillNegativeColor;
    private static readonly Color captionColor  = SpecialModifiersWeapon.Context.totalValueColor;

    #region Nested types
    /// <summary>
    /// Factory bound to the character's view, controller, context and holder types.
    /// </summary>
    public class Factory : BaseFactory<Character, CharacterView, PersonController, CharacterContext, CharacterHolder, Character.Factory>
    {
        public Factory()
            : base()
        {
        }

        protected override Character InternalCreateModel(CharacterContext context)
        {
            // The constructor is private, so outside code obtains characters through this factory;
            // the constructor runs first and the context is applied after it.
            return new Character().InitWithContextMain(context);
        }
    }
    #endregion

    /// <summary>
    /// A value from 0 to 1 that Update computes for enemies off the train from their distance to
    /// the nearest carriage; it is 0 in every other case.
    /// </summary>
    public float HitColliderScaleFactor { get; private set; }

    /// <summary>
    /// The highest fire damage already taken in the current frame. Update resets it to zero, and
    /// AcceptFireDamage applies only the part above it, so overlapping fires do not add up within
    /// one frame.
    /// </summary>
    private float _maxFireDamage;
    public Action OnEvade { get; set; }
    public Action<float> OnStealMoney { get; set; }

    /// <summary>
    /// Sets sentinel defaults, sizes the per-group experience arrays, creates the perk lists and
    /// modifier objects, builds both weapon slot holders with their callbacks, and equips the
    /// built-in secondary weapon.
    /// </summary>
    private Character()
    {
        HitColliderScaleFactor = 0;
        CanGainExperience = true;
        UID = -1;
        AssignedCarriageUID = -1;
        AfterDeathTimer = 0;
        IsPreparingToDeath = false;

        // One less than the number of ESkillGroup members. Both arrays are indexed by
        // (int)skill.SkillGroup in GainExperience, and DistributeSWAIPoints treats positions 0 to
        // 3 as intellect, strength, agility and willpower.
        int skillsCount = Enum.GetValues(typeof(ESkillGroup)).Length - 1;
        _prevAccumulatedExperience = new float[skillsCount];
        _accumulatedExperience = new float[skillsCount];
        attributePerkList = new List<ValuePair>();
        skillsPerkList = new List<ValuePair>();
        specialCharacterPerkList = new List<ValuePair>();
        specialWeaponPerkList = new List<ValuePair>();
        skillGrowSpeedPerkList = new List<ValuePair>();

        MeleeWeaponPerksModifiers = new CharacterWeaponPerkModifiers(true);
        RangeWeaponPerksModifiers = new CharacterWeaponPerkModifiers(false);
        PerkModifiers = new CharacterPerkModifiers();

        // The default secondary weapon is built from the item database's template, and its id is
        // overwritten with DefaultSecondaryWeaponId before ItemManager creates the item.
        ItemSaveData it = new ItemSaveData(ItemDataBase.Instance.defaultSecondaryWeapon);
        it.id = DefaultConstants.DefaultSecondaryWeaponId;
        _defaultSecondaryWeapon = ItemManager.CreateItem(it) as Weapon;

        // The add and remove callbacks are subscribed before any item is added, so the default
        // weapon added below passes through OnSetSecondaryWeapon and lands in MeleeWeapon with
        // this character as its skill provider.
        PrimaryWeaponItemHolder = new ItemSlotHolder(EItemType.RangeWeapon);
        PrimaryWeaponItemHolder.OnAddItem += OnSetPrimaryWeapon;
        PrimaryWeaponItemHolder.OnRemoveItem += OnRemovePrimaryWeapon;

        SecondaryWeaponItemHolder = new ItemSlotHolder(EItemType.MeleeWeapon);
        SecondaryWeaponItemHolder.OnAddItem += OnSetSecondaryWeapon;
        SecondaryWeaponItemHolder.OnRemoveItem += OnRemoveSecondaryWeapon;
        // After each removal from the secondary slot, OnAfterRemoveSecondaryWeapon adds the
        // default weapon back, so removing the melee weapon restores the built-in one.
        SecondaryWeaponItemHolder.OnAfterRemoveItem += OnAfterRemoveSecondaryWeapon;

        // Init default secondary weapon
        SecondaryWeaponItemHolder.AddItem(_defaultSecondaryWeapon);

        Belt = new Belt(this);
        Inventory = Inventory.Factory.CreateInventory();
        // Both start at 1. ApplyModifiers only ever raises them, so saved data can advance a
        // character's level but cannot lower it.
        _level = _gainLevel = 1;
    }

    /// <summary>
    /// Stays -1 until ApplyPerson copies the person's UID. The IsAIControlled setter does nothing
    /// while it is -1, and team and control lookups in the person pool use this value.
    /// </summary>
    public int UID { get; private set; }
	/// <summary>
	/// Set by UpdateAssignation; -1 when the character is not on the player's team or no carriage
	/// was given.
	/// </summary>
	public int AssignedCarriageUID { get; set; }

    /// <summary>
    /// AcceptDamage stores the critical flag here before assigning Hp, so the Hp setter can forward
    /// it to OnHpChanged.
    /// </summary>
    private bool IsCriticalDamage { get; set; }

	public bool IsMoving { get; private set; }
	public bool IsMovingTargetReached { get; set; } = true;

	private readonly Weapon _defaultSecondaryWeapon; // built-in secondary weapon type

    /// <summary>
    /// Set once, by the Hp setter, when HP reaches zero; it keeps CharacterManager.KillCharacter
    /// from being called twice and makes IsValid return false.
    /// </summary>
    public bool IsPreparingToDeath { get; private set; }
    public bool InvalidateTooltip { get; set; }

    public EArmyFlags ArmyFlags { get; set; }
    public bool FlipPatrolDirection { get; set; }

    /// <summary>
    /// The same field that GetNearestTarget writes, that GetPrediction compares for target leading,
    /// and that IsNeedRetarget checks for riders.
    /// </summary>
    public IAttackable LastTarget {
        get {
            return _lastNearestTarget;
        }
    }

    /// <summary>
    /// Overwrites the remembered target. The next GetPrediction call with a different target resets
    /// the lead calculation; one with this same target keeps the recorded position.
    /// </summary>
    public void SetPreditionTarget(IAttackable target)
    {
        _lastNearestTarget = target;
    }

    public bool WarningState { get; set; }

    public EPreconditionKind[] PreconditionsChain {
        get { return _preconditionsChain; }
        set { _preconditionsChain = value; }
    }

    public float ShelterUsageTime { get; set; }

    public MiniGameData MiniGameData { get; set; }

    public Belt Belt { get; private set; }
    public Inventory Inventory { get; private set; }

    public ItemSlotHolder PrimaryWeaponItemHolder { get; private set; }

    public ItemSlotHolder SecondaryWeaponItemHolder { get; private set; }

    /// <summary>
    /// The melee weapon is slot 0 and the ranged weapon slot 1 of _weapons. GetWeaponByType and
    /// SetWeapon index the array with (int)EWeapon, so EWeapon's values must match these positions.
    /// </summary>
    public Weapon MeleeWeapon {
        get { return _weapons[0]; }
        set { _weapons[0] = value; }
    }

    public Weapon RangedWeapon {
        get { return _weapons[1]; }
        set { _weapons[1] = value; }
    }

    /// <summary>
    /// Set by PrepareThrow and cleared by Throw or ResetThrow. While it is set, GetAttackSectorData
    /// reports the throwable's MaxDistance as the attack range instead of the ranged weapon's.
    /// </summary>
    public IThrowable PreparedThrowable { get; private set; }

    /// <summary>
    /// The sitting throw offset is rotated to face Direction, unlike WeaponOffsetPosition, which is
    /// returned in fixed axes.
    /// </summary>
    public Vector3 ThrowOffsetPosition {
        get { return Quaternion.LookRotation(Direction) * SpecialModifiersCharacter.Context.throwOffsetSitPosition; }
    }

    /// <summary>
    /// Picks the muzzle height from the pose: Sit uses the sitting offset and every other pose the
    /// standing one. It is added to Position when aiming and firing.
    /// </summary>
    public Vector3 WeaponOffsetPosition {
        get {
            switch (_pose) {
                case ETacticalPointSlotPose.Sit:
                    return SpecialModifiersCharacter.Context.weaponOffsetSitPosition;
                default:
                    return SpecialModifiersCharacter.Context.weaponOffsetStayPosition;
            }
        }
    }

    /// <summary>
    /// The point on this character that others aim at. Riders use the standing offset whatever
    /// their pose, and a character in the Fix state uses the sitting one, as when crouched.
    /// </summary>
    public Vector3 AttackOffset {
        get {
            if (IsRider)
                return SpecialModifiersCharacter.Context.targetStandOffset;
            if (PrimaryState == BaseState.Factory.Fix)
                return SpecialModifiersCharacter.Context.targetSitOffset;
            switch (_pose) {
                case ETacticalPointSlotPose.Sit:
                    return SpecialModifiersCharacter.Context.targetSitOffset;
                default:
                    return SpecialModifiersCharacter.Context.targetStandOffset;
            }
        }
    }

    /// <summary>
    /// Looks the weapon up by slot and forces it to reload; an empty slot returns null.
    /// </summary>
    public void ForceReload(EWeapon weaponId)
    {
        Weapon weapon = GetWeaponByType(weaponId);
        weapon.ForceReload();
    }

    public bool IsStanding {
        get { return _pose == ETacticalPointSlotPose.Stand; }
    }

    public ECharacterBehavior LastBehavior { get; set; }

    /// <summary>
    /// Each assignment first copies the current value into LastBehavior, so LastBehavior holds the
    /// value from before the most recent assignment.
    /// </summary>
    public ECharacterBehavior Behavior {
        get { return _behavior; }
        set {
            LastBehavior = Behavior;
            _behavior = value;
        }
    }

    /// <summary>
    /// Only an actual change does anything: Sit and Stand also switch PrimaryState to the matching
    /// state, and any other pose value is just stored.
    /// </summary>
    public ETacticalPointSlotPose Pose {
        get { return _pose; }
        set {
            if (_pose != value) {
                switch (value) {
                    case ETacticalPointSlotPose.Sit:
                        PrimaryState = BaseState.Factory.Sit;
                        break;
                    case ETacticalPointSlotPose.Stand:
                        PrimaryState = BaseState.Factory.Stand;
                        break;
                }
                _pose = value;
            }
        }
    }

    public Person.ERace Race { get; set; }

    public float Mass { get; protected set; }
    public float CargoMass { get; protected set; }

    public bool AcceptToLoad { get; private set; }

    public float RotationSpeed { get; set; }
    public float ActionAngle { get; set; }
    public float AttackSectorAngle { get; set; }
    public float AfterDeathTimer { get; private set; }
    public string SlotName { get; set; }
    public float AfterDeathTime { get; set; }

	/// <summary>
	/// _lastSlotId is updated only when the value really changes, so assigning the same slot twice
	/// keeps the earlier previous slot.
	/// </summary>
	public int SlotId {
		get { return _slotId; }
		set {
            if (value != _slotId) {
                _lastSlotId = _slotId;
            }
            _slotId = value;
        }
	}

    public int LastSlotId
    {
        get { return _lastSlotId; }
    }

    public float TransportAttackSector { get; set; }

    public int LastTacticalPointId
    {
        get { return _lastTacticalPointId; }
    }

    /// <summary>
    /// On a change the old id becomes LastTacticalPointId and the new one joins the visited list,
    /// unless it is InvalidTarget. For example 3, then 5, then -1 leaves last = 5 and visited = {3,
    /// 5}.
    /// </summary>
    public int TacticalPointId {
        get { return _tacticalPointId; }
        set {
            if (value != _tacticalPointId) {
                _lastTacticalPointId = _tacticalPointId;
                _tacticalPointId = value;
                if (value != InvalidTarget && !_visitedTacticalPoints.Contains(value))
                {
                    _visitedTacticalPoints.Add(value);
                }
            }
        }
    }

    public float HardWorkSpeed { get; private set; }
    public int TargetId { get; set; }
    public int DoctorId { get; set; }
    public bool IsSupporter { get; private set; }
    public bool IsBoostedbyDrum { get; set; }
    public bool IsUntouchable { get; private set; }

    /// <summary>
    /// True while any booster is attached, good or bad; Update removes a booster when its positive
    /// TTL runs out.
    /// </summary>
    public bool IsBoosted { get { return _boosters.Count > 0; } }

    /// <summary>
    /// A scan for any booster marked good for the player. It and HasBadBooster can both be true at
    /// once.
    /// </summary>
    public bool HasGoodBooster {
        get {
            for (int i = 0; i < _boosters.Count; i++) {
                if (_boosters[i].IsGoodForPlayer) {
                    return true;
                }
            }
            return false;
        }
    }

    public bool HasBadBooster {
        get {
            for (int i = 0; i < _boosters.Count; i++) {
                if (!_boosters[i].IsGoodForPlayer) {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Heal's state: the timer counts toward basicHealingTime, and the buffer gathers healing so
    /// the patient receives it in batches instead of every frame.
    /// </summary>
    private float _healingTimer;
    private float _healBuffer;

    public float HealingTime { get; set; }
    public float ResponseRange { get; set; }

    /// <summary>
    /// Without a person pool or its loaded data (the test game with no save), enemies count as AI
    /// controlled. Setting it needs a UID and a person pool.
    /// </summary>
    public bool IsAIControlled {
        get { return Game.personPool != null && Game.personPool.data != null ? !Game.personPool.data.controlled.Contains(UID) : _isEnemy; }
        // The setter stores nothing on the character; it sets the flag on the pooled Person found
        // by UID and returns at once while UID is -1.
        set {
            if (UID == -1) return;
            Person p = Game.personPool.PersonById(UID);
            p.IsPlayerControlled = !value;
        }
    }

    public bool IsProtagonist { get; private set; }

    public bool IsEnemy {
        get { return _isEnemy; }
        set {
            _isEnemy = value;
            // Enemies hit the Ally layer and allies hit the Enemy layer; both also hit Ground and
            // Damageable. Each layer index becomes a single bit, and the three bits are OR-ed into
            // AttackMask, which every shot and throw passes on.
            int attackableLayerMask = _isEnemy ? 1 << LayerMask.NameToLayer("Ally") : 1 << LayerMask.NameToLayer("Enemy");
            int groundLayerMask = 1 << LayerMask.NameToLayer("Ground");
            int damageableLayerMask = 1 << LayerMask.NameToLayer("Damageable");
            AttackMask = damageableLayerMask | attackableLayerMask | groundLayerMask;
            if (OnChangeAffiliation != null) {
                OnChangeAffiliation();
            }
        }
    }

    public float RiderMoraleJumpInMin { get; private set; }
    public float RiderMoraleJumpInMax { get; private set; }
    public float RiderMoraleFright { get; private set; }
    public float SoundVolume { get; private set; }

    /// <summary>
    /// A character counts as a passenger when the player controls it but it is not on the team.
    /// </summary>
    public bool IsPassenger {
        get { return !IsAIControlled && !IsOwnedByPlayer; }
    }

    public bool IsCrewMember {
        get { return IsOwnedByPlayer; }
    }

    public ESide Side {
        get {
            return (IsEnemy) ? ESide.Enemy : ESide.Allied;
        }
    }

    public bool EnabledPath { get; set; }

    /// <summary>
    /// Assigning a target also switches EnabledPath on, so any code that turns paths off must do it
    /// after setting Target.
    /// </summary>
    public Vector3 Target {
        get { return _target; }
        set {
            EnabledPath = true;
            _target = value;
        }
    }

    public ITargetable Turret { get; set; }


    public WaypointTarget WaypointTarget { get; set; }

    /// <summary>
    /// Both rates are HardWorkSpeed times the shared multiplier, so collecting and loading coal
    /// take the same time for the same mass.
    /// </summary>
    public float CoalCollectFromTenderSpeed { get { return HardWorkSpeed * CoalLoadUnloadSpeedMultiplier; } }
    public float LoadToFireboxSpeed { get { return HardWorkSpeed * CoalLoadUnloadSpeedMultiplier; } }
    public float MaxCargoMass { get; private set; }
    /// <summary>
    /// ParentId above -1 means a carriage; IsRider below treats ids at or below -100 as a
    /// transport, so values from -99 to -1 mean neither.
    /// </summary>
    public bool IsConnectedToCarriage { get { return ParentId > -1; } }

    /// <summary>
    /// True only when the parent carriage can be found and reports it is coupled to the train;
    /// without a CarriageManager it is false.
    /// </summary>
    public bool IsConnectedToTrain {
        get {
            bool isOnTrain = false;
            if (CarriageManager.instance != null) {
                Carriage car = CarriageManager.instance.GetById(ParentId);
                if (car != null) {
                    isOnTrain = car.IsConnecterToTrain;
                }
            }
            return IsConnectedToCarriage && isOnTrain;
        }
    }

    public bool IsRider { get { return ParentId <= -100; } }
    public float AccelerationSpeed { get; private set; }

    public Color PathColor { get; set; }

    /// <summary>
    /// Each booster contributes a factor and the factors multiply, starting from 1 with no
    /// boosters. For example 1.2 and 1.5 give 1.8. The four properties below follow the same rule
    /// for their own factor.
    /// </summary>
    private float ShootingSpeedBoost {
        get {
            float boost = 1f;
            for (int i = 0; i < _boosters.Count; i++) {
                boost *= _boosters[i].ShootingSpeed;
            }
            return boost;
        }
    }

    private float ReloadBoost {
        get {
            float boost = 1f;
            for (int i = 0; i < _boosters.Count; i++) {
                boost *= _boosters[i].ReloadSpeed;
            }
            return boost;
        }
    }
    private float MovementBoost {
        get {
            float boost = 1f;
            for (int i = 0; i < _boosters.Count; i++) {
                boost *= _boosters[i].MovementSpeed;
            }
            return boost;
        }
    }

    private float DamageBoost {
        get {
            float boost = 1f;
            for (int i = 0; i < _boosters.Count; i++) {
                boost *= _boosters[i].Damage;
            }
            return boost;
        }
    }

    private float AttackRangeBoost {
        get {
            float boost = 1f;
            for (int i = 0; i < _boosters.Count; i++) {
                boost *= _boosters[i].AttackRange;
            }
            return boost;
        }
    }

    /// <summary>
    /// The boosters are sorted in place, and the list is the same one Update and the other boost
    /// properties walk. The first gets full weight and the one at index i is divided by i + 1:
    /// morale boosts 2, 1 and 0.9 give 2 + 0.5 + 0.3 = 2.8. With no boosters the result is 1.
    /// </summary>
    public float MoraleBoost {
        get {
            float boost = 1f;
            bool boostFound = false;
            _boosters.Sort();
            for (int i = 0; i < _boosters.Count; i++) {
                if (!boostFound) {
                    boost = _boosters[i].MoraleBoost;
                    boostFound = true;
                    continue;
                }
                boost += _boosters[i].MoraleBoost / (i + 1);
            }
            return boost;
        }
    }

    /// <summary>
    /// Ranged reach is the weapon's MaxDistance times the attack-range boost product; with no
    /// ranged weapon it is 0.
    /// </summary>
    public float AttackRange {
        get { return (RangedWeapon != null) ? RangedWeapon.MaxDistance * AttackRangeBoost : 0f; }
    }

    /// <summary>
    /// Melee reach comes from the melee projectile's movement block rather than from a weapon
    /// property.
    /// </summary>
    public float MeleeAttackRange {
        get {
            if (MeleeWeapon != null) {
                return MeleeWeapon.ProjectileContext.moveBlockContext.maxDistance;
            }
            return 0f;
        }
    }

    /// <summary>
    /// Running needs some stamina left and HP above characterMinHPForRunCoefficient times BaseHp;
    /// Move checks this each step.
    /// </summary>
    public bool CanRun {
        get { return Stamina > 0 && Hp > BaseHp * SpecialModifiersCharacter.Context.characterMinHPForRunCoefficient; }
    }

    public int AttackMask { get; private set; }

    /// <summary>
    /// The setter clamps to 0 to MedkitBaseHp, which Heal depends on when it writes a negative
    /// remainder back to the kit. RepairKitHp below follows the same rule for Fix.
    /// </summary>
    public float MedkitHp {
        get { return _medicalKitHp; }
        set { _medicalKitHp = Mathf.Clamp(value, 0, MedkitBaseHp); }
    }

    public float MedkitBaseHp {
        get { return HealSkill.MedKitBaseHp; }
    }

    public float RepairKitHp {
        get { return _repairKitHp; }
        set { _repairKitHp = Mathf.Clamp(value, 0, RepairKitBaseHp); }
    }

    public float RepairKitBaseHp {
        get { return FixSkill.RepairKitBaseHp; }
    }

    public TextAsset DialogData {
        get { return _dialogData; }
    }

    public bool TrainExitPointVisited {
        get { return _exitPointVisited; }
        set { _exitPointVisited = value; }
    }

    /// <summary>
    /// Reading this has side effects. It evaluates the morale settings, which fire their activate
    /// and deactivate callbacks, and once entry is allowed it latches _trainEnteringStarted, which
    /// later lets entry continue without a slot.
    /// </summary>
    public bool EnableTrainEntering {
        get {
            bool tryToEnter = IsAllowedToEnterTrain();
            if (tryToEnter)
                _trainEnteringStarted = true;
            return _enableTrainEntering || tryToEnter;
        }
        set {
            _enableTrainEntering = value;
        }
    }

    /// <summary>
    /// False when there is no mini-game or it cannot be found; otherwise asks the mini-game for any
    /// free train-exit tactical point for this character.
    /// </summary>
    public bool HasSuitablePointsToEnterTrain()
    {
        MiniGame game = MiniGameData != null ? Singleton<MiniGameManager>.instance.GetById(MiniGameData.MiniGameId) : null;
        if (game == null)
            return false;
        return game.IsAnyAvailableTpByKind(ETacticalPointKind.TrainExit, this);
    }

    /// <summary>
    /// Entry must be enabled (flag or morale rule), and there must be a free exit point or one must
    /// already have been visited.
    /// </summary>
    public bool ShouldGoInsideTrain()
    {
        return EnableTrainEntering && (HasSuitablePointsToEnterTrain() || TrainExitPointVisited);
    }

    /// <summary>
    /// Only revolver, melee and bow users qualify. They need a slot or an entry already under way,
    /// and the active morale setting must be the one for entering a carriage.
    /// </summary>
    private bool IsAllowedToEnterTrain()
    {
        return (_primarySkillKind == ESkillKind.Revolver ||
                _primarySkillKind == ESkillKind.Melee ||
                _primarySkillKind == ESkillKind.Bow) &&
                (SlotId != InvalidTarget || _trainEnteringStarted) &&
            GetMoralePreconditionKind() == EPreconditionKind.EnemyEnterCarriage;
    }

    /// <summary>
    /// Walks the morale settings in order; the first whose range holds the current morale wins,
    /// gets its activate callback and decides the result. Negative entries match when morale lies
    /// between calculatedEnd and calculatedStartPoint, positive ones the other way round. An entry
    /// that is already active also matches by comparing morale against calculatedStart alone. No
    /// settings gives None.
    /// </summary>
    public EPreconditionKind GetMoralePreconditionKind()
    {
        EPreconditionKind usedIn = EPreconditionKind.None;
        var moraleSettingsCount = _characterMoraleValues == null ? 0 : _characterMoraleValues.Length;
        if (moraleSettingsCount > 0)
        {
            var currentMorale = _morale;

            for (int i = 0; i < moraleSettingsCount; ++i) {
                var lmv = _characterMoraleValues[i];

                if (usedIn == EPreconditionKind.None) {
                    if ((lmv.negative && 
                        ((currentMorale <= lmv.calculatedStartPoint && currentMorale >= lmv.calculatedEnd) || 
                        (lmv.active && currentMorale <= lmv.calculatedStart))) || 
                    (!lmv.negative && 
                        ((currentMorale >= lmv.calculatedStartPoint && currentMorale <= lmv.calculatedEnd) || 
                        (lmv.active && currentMorale >= lmv.calculatedStart)))) {
                        lmv.OnMoraleLogicActivated(this);
                        usedIn = lmv.usedIn;
                        // A matching entry skips the deactivate call below; every other entry,
                        // including any after the winner that would also match, is deactivated.
                        continue;
                    } 
                }
                lmv.OnMoraleLogicDeactivated(this);
            }
        }
        return usedIn;
    }

    public bool ShouldAttack()
    {
        return Morale / BaseMorale >= MoraleToStopAttackFrom;
    }

    public bool ShouldStayInBattle()
    {
        return Morale / BaseMorale >= MoraleToRetreatFrom;
    }

    /// <summary>
    /// Slot-holder callback. The cast puts the item in the ranged slot, and the weapon reads skill
    /// values from this character through SkillsProvider.
    /// </summary>
    private void OnSetPrimaryWeapon(IItemable weapon)
    {
        RangedWeapon = (Weapon)weapon;
        if (RangedWeapon != null) {
            RangedWeapon.SkillsProvider = this;
        }
    }

    private void OnSetSecondaryWeapon(IItemable weapon)
    {
        MeleeWeapon = (Weapon)weapon;
        if (MeleeWeapon != null) {
            MeleeWeapon.SkillsProvider = this;
        }
    }

    /// <summary>
    /// Detaches the weapon from this character's skills before the slot is emptied, so a removed
    /// weapon stops reading skills from a character that no longer holds it.
    /// </summary>
    private void OnRemovePrimaryWeapon(IItemable weapon)
    {
        if (RangedWeapon != null) {
            RangedWeapon.SkillsProvider = null;
        }
        RangedWeapon = null;
    }

    private void OnRemoveSecondaryWeapon(IItemable weapon)
    {
        if (MeleeWeapon != null) {
            MeleeWeapon.SkillsProvider = null;
        }
        MeleeWeapon = null;
    }

    /// <summary>
    /// Runs after each removal from the secondary holder and puts the built-in weapon back, so the
    /// melee slot is refilled.
    /// </summary>
    private void OnAfterRemoveSecondaryWeapon()
    {
        SecondaryWeaponItemHolder.AddItem(_defaultSecondaryWeapon);
    }

    /// <summary>
    /// The order matters. InitSkills must come before PrimarySkillKind and AbilitySkillKind, whose
    /// setters index the skill list, and before the attributes, because UpdateStrength reads
    /// SurviveSkill. WillPower sets BaseMorale before Morale is assigned, and the morale settings
    /// are built from that BaseMorale.
    /// </summary>
    protected override Character InitWithContext(CharacterContext context)
    {
        // Only under unit tests are weapons created from the context here; in play, ApplyModifiers
        // supplies them from saved data.
        if (Game.IsUnitTestRunning) {
            if (context.rangeWeaponItem != null && context.rangeWeaponItem.itemID != -1) {
                ItemSaveData it = new ItemSaveData(context.rangeWeaponItem);
                Weapon wpn = Weapon.Factory.Instance.CreateWeaponItem(it);
                PrimaryWeaponItemHolder.AddItem(wpn);
            }
            if (context.meleeWeaponItem != null && context.meleeWeaponItem.itemID != -1) {
                ItemSaveData it = new ItemSaveData(context.meleeWeaponItem);
                Weapon wpn = Weapon.Factory.Instance.CreateWeaponItem(it);
                SecondaryWeaponItemHolder.AddItem(wpn);
            }
        }

        EPreconditionKind[] preconditions = CharacterContext.LoadPreconditionsChain(context.preconditionsChainPrefab);
        Name = context.name;
        Id = NextId;
        Race = context.race;
        PreconditionsChain = preconditions;
        Mass = context.mass;
        _baseCargoMass = context.defaultCargoCarryMass;
        MaxWalkSpeed = context.walkSpeed;
        // Run speed is stored as walk speed times a global coefficient; both are scaled again by
        // MovementBoost each time they are read.
        MaxRunSpeed = MaxWalkSpeed * SpecialModifiersCharacter.Context.characterRunSpeedCoefficient;
        HardWorkSpeed = context.hardWorkSpeed;
        ResponseRange = context.responseRange;
        RotationSpeed = SpecialModifiersCharacter.Context.rotationSpeed;
        
        PrimatySkillGrowCoefficient = context.mainSkillGrowCoefficient;
        InitSkills(context.skillContext);
        PrimarySkillKind = context.mainSkill;
        AbilitySkillKind = context.mainability;
        SetSkillsGrowSpeed();
        Intellect = context.intellect;
        Strength = context.strength;
        Agility = context.agility;
        WillPower = context.will;
        RiderMoraleJumpInMin = context.riderMoraleJumpInMin;
        RiderMoraleJumpInMax = context.riderMoraleJumpInMax;
        RiderMoraleFright = context.riderMoraleFright;
        // The context gives a fraction, for example 0.5, which becomes 50% of the BaseMorale just
        // computed from willpower.
        Morale = context.initialMoraleRelative * BaseMorale;
        MedkitHp = MedkitBaseHp;
        RepairKitHp = RepairKitBaseHp;
        ExperienceHolder = new ExperienceHolder(context.experienceCost, context.experiencePerHPCost, BaseHp, true);
        Behavior = context.defaultBehavior;
        // UID is still -1 here, so this setter returns without effect; ApplyModifiers sets the
        // flag again once the person is known.
        IsAIControlled = context.isAIControlled;
        // Goes through the setter so AttackMask is built and OnChangeAffiliation fires even for
        // allies.
        IsEnemy = false;
        IsProtagonist = context.isProtagonist;
        IsSupporter = context.support;
        CargoMass = 0;
        HealingTime = 0;
        DoctorId = -1;
        AfterDeathTimer = context.afterDeathUpdateTime;
        AcceptToLoad = true;
        // _slotId starts at 0, so this assignment records 0 as LastSlotId; TacticalPointId already
        // holds InvalidTarget and does not change.
        SlotId = InvalidTarget;
        TacticalPointId = InvalidTarget;
        TargetId = InvalidTarget;
        Position = Vector3.zero;
        Direction = new Vector3(1, 0, 0);
        SoundVolume = context.soundVolume;
        ParentId = context.parentId;
        ActionAngle = context.actionAngle;
        AttackSectorAngle = context.attackSectorAngle;
        EnableTrainEntering = true;

        if (context.dialogFile != null) {
            _dialogData = context.dialogFile.obj;
        }

        _lastNearestTargetTime = -1;
        Pose = ETacticalPointSlotPose.Stand;
        ArmyFlags = context.armyFlags;

        // Morale settings
        _characterMoraleValues = InitMoraleValuesWithSettings(BaseMorale);
        InitPhrases(context.usagePhrases);
        return this;
    }

    /// <summary>
    /// Each entry comes from MakeCopyAndInit on the shared settings, scaled to this character's
    /// base morale. Entries used for entering a carriage get an EnterTrainMoraleLogic. With no
    /// settings the result is null, which GetMoralePreconditionKind treats as none.
    /// </summary>
    private static CharacterMoraleValues[] InitMoraleValuesWithSettings(float baseMorale)
    {
        var moraleSettings = SpecialModifiersCharacter.Context.moraleSetting;
        var moraleSettingsCount = moraleSettings == null ? 0 : moraleSettings.Length;
        if (moraleSettingsCount <= 0)
            return null;
        var moralevalues = new CharacterMoraleValues[moraleSettingsCount];
        for (int i = 0; i < moraleSettingsCount; ++i) {
            var it = moralevalues[i] = moraleSettings[i].MakeCopyAndInit(baseMorale);

            if (it.usedIn == EPreconditionKind.EnemyEnterCarriage) {
                it.SetMoraleLogic(new EnterTrainMoraleLogic());
            }
        }
        return moralevalues;
    }

    /// <summary>
    /// Linear in the horse's speed fraction: min 0.3, max 0.7 and half speed give 0.5. A
    /// non-positive max speed is treated as full speed, giving the max.
    /// </summary>
    public float GetRelativeMoraleToJumpIn(float horseSpeed, float horseMaxSpeed)
    {
        float abs = 1;
        if (horseMaxSpeed > 0) {
            abs = Mathf.Clamp01(horseSpeed / horseMaxSpeed);
        }
        return RiderMoraleJumpInMin + ((RiderMoraleJumpInMax - RiderMoraleJumpInMin) * abs);
    }

    /// <summary>
    /// The setter clamps the result, so a modifier above 1 still caps at a full kit and one at or
    /// below 0 empties it.
    /// </summary>
    public void RechargeMedicalKit(float modifier = 1f)
    {
        MedkitHp = MedkitBaseHp * modifier;
    }

    public void RechargeRepairKit(float modifier = 1f)
    {
        RepairKitHp = RepairKitBaseHp * modifier;
    }

    /// <summary>
    /// Overwrites the character from saved person data. Skills are rebuilt first, then attributes,
    /// weapons, containers and perk lists; the perks are re-applied and the grow speeds recomputed.
    /// HP, experience, level and the experience arrays come last.
    /// </summary>
    public void ApplyModifiers(CharacterModifiersContext modifiersContext)
    {
        IsAIControlled = modifiersContext.isAIControlled;
        InitSkills(modifiersContext.skillContext);
        RechargeMedicalKit(modifiersContext.medKitModifier);
        RechargeRepairKit(modifiersContext.repKitModifier);


        // Belt naming and parenting use UID, which ApplyPerson assigns just before calling here.
        Belt.SetName(Name + " " + "Belt".Localize(ELCategory.GameLogic));
        Belt.SetParentId(UID);


        if (modifiersContext.primarySkillKind != ESkillKind.None) {
            PrimarySkillKind = modifiersContext.primarySkillKind;
        }

        if (modifiersContext.mainAbilityKind != ESkillKind.None) {
            AbilitySkillKind = modifiersContext.mainAbilityKind;
        }

        Strength = modifiersContext.strength;
        WillPower = modifiersContext.willpower;
        Agility = modifiersContext.agility;
        Intellect = modifiersContext.intellect;
        EvasionAmplifier = modifiersContext.evasionAmplifier;

        // A weapon is created only for save data with a real type id; adding it to the holder runs
        // the slot callback that equips it.
        if (modifiersContext.secondaryWeaponSaveData != null && modifiersContext.secondaryWeaponSaveData.itemTypeUID != -1) {
            Weapon weapon = Weapon.Factory.Instance.CreateWeaponItem(modifiersContext.secondaryWeaponSaveData);
            SecondaryWeaponItemHolder.AddItem(weapon);
        }

        if (modifiersContext.primaryWeaponSaveData != null && modifiersContext.primaryWeaponSaveData.itemTypeUID != -1) {
            Weapon weapon = Weapon.Factory.Instance.CreateWeaponItem(modifiersContext.primaryWeaponSaveData);
            PrimaryWeaponItemHolder.AddItem(weapon);
        }

        if (modifiersContext.beltSaveData != null) {
            Belt.InitContainer(modifiersContext.beltSaveData);
        }

        if (modifiersContext.inventorySaveData != null) {
            Inventory.InitContainer(modifiersContext.inventorySaveData);
            Inventory.SetParentId(UID);
            Inventory.SetName(Name + "'s inventory");
        }

        // Null lists in the incoming context are replaced in place, so the copies below never
        // start from null and the context keeps the empty lists afterwards.
        if (modifiersContext.attributePerkList == null) {
            modifiersContext.attributePerkList = new List<ValuePair>();
        }

        if (modifiersContext.specialCharacterPerkList == null) {
            modifiersContext.specialCharacterPerkList = new List<ValuePair>();
        }

        if (modifiersContext.specialWeaponPerkList == null) {
            modifiersContext.specialWeaponPerkList = new List<ValuePair>();
        }

        if (modifiersContext.skillGrowSpeedPerkList == null) {
            modifiersContext.skillGrowSpeedPerkList = new List<ValuePair>();
        }

        // The lists are copied, so later AddPerk calls grow the character's lists without writing
        // into the context object.
        attributePerkList = new List<ValuePair>(modifiersContext.attributePerkList);
        specialCharacterPerkList = new List<ValuePair>(modifiersContext.specialCharacterPerkList);
        specialWeaponPerkList = new List<ValuePair>(modifiersContext.specialWeaponPerkList);
        skillGrowSpeedPerkList = new List<ValuePair>(modifiersContext.skillGrowSpeedPerkList);

        // Re-applies every stored perk to the freshly rebuilt skills and attributes, then
        // recomputes grow speeds, because skill-speed perks change SkillGrowSpeedModifiers.
        InitPerks();
        SetSkillsGrowSpeed();

        // Written straight to the field, so there is no clamp to BaseHp, no OnHpChanged event and
        // no death check.
        _hp = BaseHp * modifiersContext.hpModifier;
        _exp = modifiersContext.totalExperience;
        _perkSeed = modifiersContext.perkSeed;

        // Saved level and gain level count only when they are not below the current values.
        if (modifiersContext.level >= _level) {
            _level = modifiersContext.level;
        }

        if (modifiersContext.gainLevel >= _gainLevel) {
            _gainLevel = modifiersContext.gainLevel;
        }

        SetNextLevelExperienceLimit();

        // Matches the size used in the constructor. A saved array longer than this makes
        // Array.Copy throw; a shorter one copies only its own length.
        int n = Enum.GetValues(typeof(ESkillGroup)).Length - 1;

        if (modifiersContext.accumulatedExperience == null) {
            modifiersContext.accumulatedExperience = new float[n];
        }

        if (modifiersContext.prevAccumulatedExperience == null) {
            modifiersContext.prevAccumulatedExperience = new float[n];
        }

        Array.Copy(modifiersContext.accumulatedExperience, _accumulatedExperience, modifiersContext.accumulatedExperience.Length);
        Array.Copy(modifiersContext.prevAccumulatedExperience, _prevAccumulatedExperience, modifiersContext.prevAccumulatedExperience.Length);
    }

    /// <summary>
    /// Loads a pooled person onto this character and returns true when it had to be levelled up
    /// with Develop.
    /// </summary>
    public bool ApplyPerson(Person person)
    {
        bool isDevelopmentRequired = false;
        UID = person.UID;
        Name = person.name;
        _dialogData = person.dialog != null ? person.dialog.obj : null;
        ApplyModifiers(person.modifier);
        InitStore(person.modifier.storeData, person.race);

        // A level of 0 picks a level near the hero's, from hero level - 1 upward and never below
        // 1, or a small random level when there is no hero.
        int meanLevel = Level;
        if (meanLevel == 0) {
            Character hero = CharacterManager.instance.HeroCharacter();
            if (hero != null) {
                meanLevel = Game.random.Range(hero.Level - 1, hero.Level + 3);
                if (meanLevel < 1) {
                    meanLevel = 1;
                }
            } else {
                meanLevel = Game.random.Range(1, 3);
            }
        }

        // Zero experience together with a positive level means the person was never developed, so
        // skills and attributes are generated up to that level.
        if (Math.Abs(Exp) < 0.01f && meanLevel > 0) {
            Develop(meanLevel);
            isDevelopmentRequired = true;
        }

        // Experience is then raised to at least the minimum for the current level.
        int minExperience = SpecialModifiersSkills.Context.GetExperienceByCharacterLevel(Level);

        if (Exp < minExperience) {
            Exp = minExperience;
        }

        // Only for non-teammates with no price yet. Integer division rounds the per-level part
        // down to a multiple of 5: level 3 with a roll of 12 gives 36 / 5 * 5 = 35, added to the
        // base price.
        if (Math.Abs(person.priceForHire) < 0.001f && !person.IsTeammate) {
            person.priceForHire = SpecialModifiersSkills.Context.mercBasePrice.Value +
                                  Level * (int)Game.random.Range(SpecialModifiersSkills.Context.mercPricePerLevel.x, SpecialModifiersSkills.Context.mercPricePerLevel.y) / 5 * 5;
        }

        return isDevelopmentRequired;
    }

    /// <summary>
    /// Alive means HP above zero and no death already under way.
    /// </summary>
    public bool IsValid()
    {
        return _hp > 0 && !IsPreparingToDeath;
    }

    public float DistanceTo(IPositionProvider target)
    {
        return DistanceTo(target.Position);
    }

    public float DistanceTo(Vector3 target)
    {
        return Vector3.Distance(Position, target);
    }

    /// <summary>
    /// A turret's sector data comes first. Otherwise the sectors of the character's current cell
    /// are used, dropping window sectors while not standing. With no cell the returned data is left
    /// at its defaults.
    /// </summary>
    public AttackSectorData GetAttackSectorData()
    {
        if (Turret != null) {
            return Turret.GetAttackSectorData();
        }

        AttackSectorData data = new AttackSectorData();
        Cell cell = CarriageManager.instance.FindCurrentCell(this);
        if (cell != null) {
            List<AttackSector> sectors = new List<AttackSector>();
            for (int i = 0; i < cell.attackSectors.Length; i++) {
                if(!IsStanding && cell.attackSectors[i].isWindow)
                    continue;
                sectors.Add(cell.attackSectors[i]);
            }
            data.attackSectors = sectors.ToArray();
            data.position = cell.Position;
            data.direction = cell.Direction;
            if (PreparedThrowable != null) {
                data.range = PreparedThrowable.MaxDistance;
            } else {
                data.range = (RangedWeapon != null) ? RangedWeapon.MaxDistance * AttackRangeBoost : 0f;
            }
        }

        return data;
    }

	public void ResetVistedTactcialPoints()
	{
		_visitedTacticalPoints.Clear();
	}

	public bool HasVistedTactcialPoint(int tacticalPointId)
	{
		return _visitedTacticalPoints.Contains(tacticalPointId);
	}

    /// <summary>
    /// Marks only the slot matching inWeapon as active and every other non-empty slot as inactive.
    /// </summary>
    public void SetWeapon(EWeapon inWeapon)
    {
        for (int i = 0; i < _weapons.Length; ++i) {
            Weapon weapon = _weapons[i];
            if (weapon != null) {
                weapon.Active = (i == (int)inWeapon);
            }
        }
    }

    private void ResetTurretWeaponState()
    {
        ITargetable turret = Turret;
        if (turret != null) {
            turret.ResetWeaponState(this);
        }
    }

    /// <summary>
    /// Turret supporters switch to the prepare state for their turret type, face it and reset its
    /// weapon state; others go idle. Under treatment or sitting is never overridden. Returning 0
    /// means the whole dt was used.
    /// </summary>
    public float Idle(float dt)
    {
        IsMoving = false;
        if (Behavior == ECharacterBehavior.TurretSupport && Turret != null) {
            if (PrimaryState != BaseState.Factory.UnderTreatment && PrimaryState != BaseState.Factory.Sit) {
                switch (Turret.Weapon.WeaponType) {
                    case EWeaponType.CannonTurret:
                        PrimaryState = BaseState.Factory.CannonTurretPrepare;
                        break;
                    case EWeaponType.GatlingTurret:
                        PrimaryState = BaseState.Factory.GatlingTurretPrepapre;
                        break;
                    case EWeaponType.HowitzerTurret:
                        PrimaryState = BaseState.Factory.HowitzerTurretPrepare;
                        break;
                }

                Direction = (Turret.Position - Position).normalized;
                ResetTurretWeaponState();
            }
        } else if (PrimaryState != BaseState.Factory.UnderTreatment && PrimaryState != BaseState.Factory.Sit) {
            PrimaryState = BaseState.Factory.Idle;
        }

        return 0f;
    }

	/// <summary>
	/// Advances toward target for one step. It reports arrival at walk speed when one walking step
	/// covers the rest; otherwise it speeds up or slows down between walk and run speed and returns
	/// the leftover time on arrival, or 0.
	/// </summary>
	public float Move(ITarget target, float dt) 
    {
        Pose = ETacticalPointSlotPose.Stand;

        if (!IsMoving) {
            Speed = MaxWalkSpeed;
            _startMovingPosition = Position;
        }
        IsMoving = true;

        float d = target.Distance;
        float len = dt * MaxWalkSpeed;

        // target.Advance shortens len to what was left after reaching the target, so a positive
        // remainder means arrival and is turned back into seconds at walk speed.
        if (len >= d) {
            Speed = MaxWalkSpeed;
            Position = target.Advance(ref len);
            float t = len / MaxWalkSpeed;
            if (t > 0f) {
                IsMoving = false;
                PrimaryState = BaseState.Factory.None;
            }
            return t;
        }

        float accelerationDistance = IsConnectedToCarriage ? 
            SpecialModifiersCharacter.Context.characterRunAccelerationDistance : 
            SpecialModifiersCharacter.Context.characterRunGroundMinDistance;

        float distance = Vector3.Distance(_startMovingPosition, Position);
        // Acceleration needs more remaining distance than the acceleration distance, and the whole
        // trip (covered plus remaining) must exceed the minimum run distance.
        _canAccelerate = d > accelerationDistance;
        _accelerationState = distance + d > SpecialModifiersCharacter.Context.characterMinDistanceForRun && _canAccelerate;

        float averageSpeed = (MaxWalkSpeed + MaxRunSpeed) / 2f;
        // Built from v^2 = 2as using the mean of walk and run speeds. Walk 2, run 4 and distance 3
        // give 9 / 6 = 1.5 per second, negative when not running, so Speed ramps and is held
        // between walk and run speed.
        AccelerationSpeed = averageSpeed * averageSpeed * ((_accelerationState && CanRun) ? 1 : -1) / (accelerationDistance * 2);
        Speed = Mathf.Clamp(Speed + AccelerationSpeed * dt, MaxWalkSpeed, MaxRunSpeed);

        float shift = dt * Speed, shiftRest = shift;
        Position = target.Advance(ref shift);
        shiftRest -= shift;

        // A character already running keeps Run while it can; otherwise Run is chosen only while
        // accelerating with stamina left.
        if (PrimaryState.StateID == EState.Run && CanRun) {
            PrimaryState = BaseState.Factory.Run;
        } else {
            PrimaryState = AccelerationSpeed > 0 && Stamina > 0 ? BaseState.Factory.Run : BaseState.Factory.Walk;
        }

        float t1 = shift / Speed;
        float d1 = Vector3.SqrMagnitude(Position - target.Position);

        // Arrival is a leftover step or being within 0.01 units of the target; the returned time
        // is then the remaining gap at the current speed when that gap is positive.
        if (t1 > 0f || d1 <= 0.0001f) {
            float resultTime = (float)Math.Sqrt(d1) / Speed;
            t1 = resultTime > 0 ? resultTime : t1;
            IsMoving = false;
            PrimaryState = BaseState.Factory.None;
        }

        return t1;
    }

    /// <summary>
    /// Moves the character across a carriage joint toward the cell of the chosen side, releasing
    /// the current cell on every call. The head side is used unless destinationCell is the head
    /// slot's cell. IsUntouchable stays set until the target is reached and the next carriage takes
    /// the character.
    /// </summary>
    public float ChangeCarriage(float dt, CarriageJoint joint, Cell currentCell, Cell destinationCell)
    {
        IsUntouchable = true;
        PrimaryState = BaseState.Factory.ChangeCarriage;

        Carriage nextCarriage = joint.TailCarriage;
        Cell nextCell = joint.TailSlot.cell;

        if (joint.HeadSlot.cell != destinationCell) {
            nextCarriage = joint.HeadCarriage;
            nextCell = joint.HeadSlot.cell;
        }

        currentCell.Release(this);
        GOAP.ITarget target = FixedTarget.Instantiate(this, nextCell.Position);

        float shift = dt * MaxWalkSpeed;
        Position = target.Advance(ref shift);
        float resultTime = shift / MaxWalkSpeed;
        if (resultTime > 0) {
            PrimaryState = BaseState.Factory.None;
            nextCarriage.EnterCharacter(this, nextCell);
            IsUntouchable = false;
        }

        return resultTime;
    }

    /// <summary>
    /// Off-team characters or no carriage clear the assignment. Otherwise the given carriage is
    /// used if it accepts the character, else any free point on the user train; none found leaves
    /// -1 and logs a warning.
    /// </summary>
    public void UpdateAssignation(Carriage carriage = null)
    {
        if (carriage == null || !IsOwnedByPlayer) {
            AssignedCarriageUID = -1;
        } else {
            int uid = InvalidTarget;
            if (carriage.CharacterCanBeAssigned()) {
                uid = carriage.UID;
            } else {
                uid = Train.userTrain.GetFreeAssignationUID();
            }
            if (uid == InvalidTarget) {
                Debug.LogWarning("Train don't have free assignation points!");
            }
            AssignedCarriageUID = uid;
        }
    }

    /// <summary>
    /// Detaches the character from any transport it rides (ParentId names it) before the carriage
    /// takes it; the whole dt is returned because entering takes no time here.
    /// </summary>
    public float EnterTrain(float dt, Carriage carriage, Cell cell)
    {
        Transport transport = TransportManager.instance.GetById(ParentId);
        if (transport != null) {
            transport.DetachCharacter(this);
        }

        PrimaryState = BaseState.Factory.EnterTrain;
        carriage.EnterCharacter(this, cell);
        return dt;
    }

    /// <summary>
    /// Rotates toward the target direction at RotationSpeed; a positive remaining shift means the
    /// turn finished and is converted back to seconds.
    /// </summary>
    public float Turn(DirectionTarget target, float dt)
    {
        PrimaryState = BaseState.Factory.Turn;
        float rotationSpeed = RotationSpeed;
        float shift = dt * rotationSpeed;
        Direction = target.Advance(ref shift, true);
        if (shift > 0) {
            PrimaryState = BaseState.Factory.None;
        }
        return shift / rotationSpeed;
    }

    /// <summary>
    /// Sitting scales reload speed per weapon family. The weapon gets boosted time, and its
    /// leftover is divided back to real seconds: a booster of 2 turns dt 0.5 into 1.0, and a
    /// leftover of 0.4 returns 0.2.
    /// </summary>
    public float Reload(float dt, EWeapon weaponID)
    {
        SecondaryState = BaseState.Factory.Reload;
        float reloadBooster = ReloadBoost;
        if(Pose == ETacticalPointSlotPose.Sit)
        {
            Weapon weapon = GetWeaponByType(weaponID);
            if(weapon.WeaponType == EWeaponType.Revolver)
                reloadBooster *= SpecialModifiersCharacter.Context.sitRevolverReloadCoefficient;
            else if(weapon.WeaponType == EWeaponType.Rifle)
                reloadBooster *= SpecialModifiersCharacter.Context.sitRifleReloadCoefficient;
            else if(weapon.WeaponType == EWeaponType.Fists || weapon.WeaponType == EWeaponType.Knife
                || weapon.WeaponType == EWeaponType.Axe || weapon.WeaponType == EWeaponType.Cudgel)
                reloadBooster *= SpecialModifiersCharacter.Context.sitMeleeReloadCoefficient;
        }
        return GetWeaponByType(weaponID).Reload(dt * reloadBooster) / reloadBooster;
    }

    public void UpdateWeapon(float dt, EWeapon weaponID)
    {
        Weapon wpn = GetWeaponByType(weaponID);
        if (wpn != null) {
            UpdateWeapon(dt, wpn, false);
        }
    }

    /// <summary>
    /// Time already spent on the weapon by a wait action. The next normal update subtracts it, so
    /// timers do not advance twice: a wait of 0.3 then dt 0.2 leaves 0.1 owed and skips; the next
    /// dt 0.2 applies 0.1.
    /// </summary>
    private float _timeUsedFromWaitAction;
    public void UpdateWeapon(float dt, Weapon weapon, bool fromWaitAction)
    {
        if (fromWaitAction) {
            _timeUsedFromWaitAction += dt;
        }
        else if (_timeUsedFromWaitAction > 0f) {
            dt -= _timeUsedFromWaitAction;
            if (dt < 0f) {
                _timeUsedFromWaitAction = -dt;
                return;
            }
            _timeUsedFromWaitAction = 0f;
        }

        // Stunned or dying characters neither count down shot delay nor reload.
        if (PrimaryState == BaseState.Factory.Stun ||
            PrimaryState == BaseState.Factory.PrepareDeath) {
            return;
        }

        weapon.ShotDelay -= dt;
        if (PrimaryState.StateID == EState.Idle ||
            PrimaryState.StateID == EState.Sit ||
            PrimaryState.StateID == EState.Stand ||
            PrimaryState.StateID == EState.None || // both as default state and ready for shot state
            PrimaryState.StateID == EState.BowShot ||
            PrimaryState.StateID == EState.PrepareBow ||
            PrimaryState.StateID == EState.Throw ||
            PrimaryState.StateID == EState.PistolShot ||
            PrimaryState.StateID == EState.PreparePistolShot || 
            PrimaryState.StateID == EState.RifleShot ||
            PrimaryState.StateID == EState.PrepareRifleShot) {

            // With an empty magazine or a forced reload, AI foot soldiers sit down (the Pose
            // setter switches to Sit); others drop to Idle unless idle or throwing already. The
            // reload then runs, but only in the states listed below; any other state passes 0 and
            // pauses it.
            if (!weapon.HasBullets || weapon.IsNeedForceReload) {
                if (IsAIControlled && !IsRider) {
                    Pose = ETacticalPointSlotPose.Sit;
                } else if (PrimaryState.StateID != EState.Idle && PrimaryState.StateID != EState.Throw) {
                    PrimaryState = BaseState.Factory.Idle;
                }
                SecondaryState = weapon.ReloadState;
                float reloadMod = PrimaryState.StateID == EState.PistolShot || 
                    PrimaryState.StateID == EState.RifleShot || 
                    PrimaryState.StateID == EState.Throw ||
                    PrimaryState.StateID == EState.BowShot ||
                    PrimaryState.StateID == EState.Reload ||
                    PrimaryState.StateID == EState.None ||
                    PrimaryState.StateID == EState.Idle ||
                    PrimaryState.StateID == EState.Sit ||
                    PrimaryState.StateID == EState.Stand ||
                    PrimaryState.StateID == EState.BowReload
                    ? 1f : 0f;
                weapon.Reload(dt * reloadMod);
                return;
            }
        }

        // AI foot soldiers in a slot take on the slot's pose whenever no reload is pending.
        if (IsAIControlled && !IsRider && SlotId != InvalidTarget) {
			TacticalPointSlot slot = TacticalPointSlot.FindSlotById(SlotId);

            TacticalPointSlot correctSlot = slot;
			if (slot != null && correctSlot.Pose != Pose) {
				Pose = correctSlot.Pose;
			}
        }

        // Reached only when no reload was started above, so the secondary layer returns to idle.
        SecondaryState = BaseState.Factory.Idle;
    }

    /// <summary>
    /// Aims from the weapon offset to the enemy's attack offset, falling back to the facing when
    /// the two points coincide. The shot state is shown only once the weapon reports a positive
    /// result; otherwise the prepare state stays.
    /// </summary>
    public float MeleeAttack(float dt, IAttackable enemy)
    {
        if (MeleeWeapon != null) {
            Vector3 shotPosition = Position;
            PrimaryState = MeleeWeapon.PrepareState;
            Vector3 shotDirection = (enemy.Position + enemy.AttackOffset - (Position + WeaponOffsetPosition)).normalized;
            if (shotDirection.sqrMagnitude <= 0f) {
                shotDirection = Direction;
            }
            float result = MeleeWeapon.Shoot(dt, shotPosition + WeaponOffsetPosition, shotDirection, AttackMask, null);
            if (result > 0f) {
                PrimaryState = MeleeWeapon.ShotState;
            }
            return result;
        }
        return dt;
    }

    /// <summary>
    /// Fires the melee weapon at once through InternalShot, without the shot timing of MeleeAttack,
    /// and returns dt unchanged.
    /// </summary>
    public float InstantMeleeAttack(float dt, IAttackable enemy)
    {
        if (MeleeWeapon != null) {
            Vector3 shotPosition = Position;
            PrimaryState = MeleeWeapon.PrepareState;
            Vector3 shotDirection = (enemy.Position + enemy.AttackOffset - (Position + WeaponOffsetPosition)).normalized;
            if (shotDirection.sqrMagnitude <= 0f) {
                shotDirection = Direction;
            }

            Damage.ProjectileBlocks.BlockProjectile result;
            MeleeWeapon.InternalShot(shotPosition + WeaponOffsetPosition, shotDirection, out result, AttackMask);
            PrimaryState = MeleeWeapon.ShotState;
        }
        return dt;
    }

    /// <summary>
    /// Chooses a target in order: the nearest visible enemy in range and sector, a window cell of
    /// the user train in the sector, the nearest carriage, or a dummy point straight ahead at
    /// AttackRange. The choice is stored for LastTarget and prediction.
    /// </summary>
    public IAttackable GetNearestTarget()
    {
        float sectorAngle = IsRider ? TransportAttackSector : AttackSectorAngle;
        Character nearestVisibleEnemyInRangedSector = CharacterManager.instance.GetNearestVisibleEnemyInRangedSector(this, AttackRange, sectorAngle);
        Vector3 position = Position;
        Vector3 direction = Direction;
        if (nearestVisibleEnemyInRangedSector != null) {
            _lastNearestTarget = nearestVisibleEnemyInRangedSector;
        } else {
            Cell nearestWindowPoint = Train.userTrain.FindNearestWindowPointInSector(position, direction, sectorAngle);
            if (nearestWindowPoint != null) {
                _lastNearestTarget = new DummyAttackable(this, nearestWindowPoint);
            } else {
                Carriage nearestCarriage = Train.userTrain.NearestCarriage(position, true);
                if (nearestCarriage != null) {
                    _lastNearestTarget = nearestCarriage;
                } else {
                    _lastNearestTarget = new DummyAttackable(Position + direction * AttackRange, direction);
                }
            }
        }
        return _lastNearestTarget;
    }

    public void PrepareThrow(IThrowable throwable)
    {
        PreparedThrowable = throwable;
    }

    public void ResetThrow()
    {
        PreparedThrowable = null;
    }

    /// <summary>
    /// Within MaxDistance, the throwable's speed is matched to the distance and a ballistic
    /// direction aimed at a fixed offset above the target; when that has no solution, or the target
    /// is too far, a plain 45-degree arc toward it is used. A usage phrase plays only if the throw
    /// happened.
    /// </summary>
    public float Throw(float dt, IThrowable throwable, IAttackable target)
    {
        Pose = ETacticalPointSlotPose.Stand;
        var thrower = Position + ThrowOffsetPosition;
        Vector3 throwDirection;
        float distance = Vector3.Distance(Position, target.Position);
        var targetPos = target.Position;
        if (distance < throwable.MaxDistance) {
            float maxSpeed = MathHelper.GetMaxSpeedForDistance(distance);
            throwable.MaxSpeed = maxSpeed;
            bool validCalc;
            throwDirection = MathHelper.GetThrowDirection(thrower, targetPos + SpecialModifiersCharacter.Context.defaultBallisticWeaponTargetOffset, maxSpeed, out validCalc, false);
            if (!validCalc)
                throwDirection = MathHelper.GetThrowDirection((targetPos - Position).normalized, 45f);
        } else {
            throwDirection = MathHelper.GetThrowDirection((targetPos - Position).normalized, 45f);
        }

        int itemID = throwable.BaseTypeID;
        float result = throwable.Throw(dt, thrower, throwDirection, AttackMask);
        if (result > 0f) {
            CheckUsing(itemID);
        }
        PrimaryState = BaseState.Factory.DirectThrow;
        ResetThrow();
        return result;
    }

    /// <summary>
    /// Set to -1 in InitWithContext, so the first IsNeedRetarget call asks for a new target.
    /// </summary>
    private float _lastNearestTargetTime;

	/// <summary>
	/// Each call past the timer asks for a retarget and restarts the delay, so checking uses up the
	/// timer. Riders also retarget with no target, or when the target lies outside half the
	/// transport sector around the mount's heading: with a 90-degree sector, a target 50 degrees
	/// off triggers it.
	/// </summary>
	public bool IsNeedRetarget()
	{
        bool needRetarget = false;
        float time = GameTime.time.Time;
        if (_lastNearestTargetTime < time) {
            needRetarget = true;
            _lastNearestTargetTime = time + SpecialModifiersCharacter.Context.lastNearestTargetSwitchDelay;
        }

		if (IsRider) {
			if (_lastNearestTarget == null)
				return true;

            if (needRetarget)
                return true;

			Transport transport = TransportManager.instance.GetById(ParentId);
			if (transport != null) {
				Vector3 attackDirection = _lastNearestTarget.Position - Position;
				attackDirection.y = 0;

				float viewAngleFromMount = Vector3.Angle(transport.Direction, attackDirection.normalized);
				bool targetViewNotOnCharacter = viewAngleFromMount > TransportAttackSector * 0.5f;
				return targetViewNotOnCharacter;
			}
        }
        return needRetarget;
	}

    /// <summary>
    /// Fires with damage and shooting-speed boosts; the shot state shows only when a projectile was
    /// actually created, otherwise the prepare state stays.
    /// </summary>
    public float RangeAttack(float dt, IAttackable target)
    {
        if (RangedWeapon != null) {
            WeaponBooster booster = new WeaponBooster { damageBooster = DamageBoost, shootingSpeedBooster = ShootingSpeedBoost, criticalDamageBooster = 1f};
            Vector3 weaponPosition;
            Vector3 direction;
            CalculateShootingData(out weaponPosition, out direction, target);
            Damage.ProjectileBlocks.BlockProjectile newProjectile;
            float result = RangedWeapon.Shoot(dt, weaponPosition, direction, out newProjectile, AttackMask, booster);
            PrimaryState = (newProjectile != null) ? RangedWeapon.ShotState : RangedWeapon.PrepareState;
            return result;
        }
        return dt;
    }

    public float InstantRangeAttack(float dt, IAttackable target)
    {
        if (RangedWeapon != null) {
            Vector3 weaponPosition;
            Vector3 direction;
            CalculateShootingData(out weaponPosition, out direction, target);
            PrimaryState = RangedWeapon.PrepareState;
            Damage.ProjectileBlocks.BlockProjectile result;
            RangedWeapon.InternalShot(weaponPosition, direction, out result, AttackMask);
            PrimaryState = RangedWeapon.ShotState;
        }
        return dt;
    }

    /// <summary>
    /// Bow and TNT force standing and aim a ballistic arc at the predicted point, falling back to
    /// 45 degrees. Guns aim straight and start the shot 0.5 units along that line from the muzzle.
    /// Other types fire along the current facing.
    /// </summary>
    private void CalculateShootingData(out Vector3 shotPosition, out Vector3 shotDirection, IAttackable target)
    {
        Vector3 prediction = GetPrediction(RangedWeapon.WeaponType, target, RangedWeapon.ProjectileContext.moveBlockContext.speed);

        switch (RangedWeapon.WeaponType) {
            case EWeaponType.TNT:
            case EWeaponType.Bow:
                Pose = ETacticalPointSlotPose.Stand;
                float throwSpeed = RangedWeapon.ProjectileContext.moveBlockContext.speed;
                shotPosition = Position + WeaponOffsetPosition;
                bool success;
                shotDirection = MathHelper.GetThrowDirection(shotPosition, (prediction + target.Position + target.AttackOffset + SpecialModifiersCharacter.Context.defaultBallisticWeaponTargetOffset), throwSpeed, out success, true);
                if (!success) {
                    shotDirection = MathHelper.GetThrowDirection((target.Position + target.AttackOffset - Position).normalized, 45f);
                }
                Debug.DrawLine(Position + Vector3.up * 6f, target.Position + Vector3.up * 6f, Color.white);
                break;
            case EWeaponType.Revolver:
            case EWeaponType.Rifle:
            case EWeaponType.Shotgun:
                shotDirection = ((prediction + target.Position + target.AttackOffset) - Position - WeaponOffsetPosition).normalized;
                shotPosition = Position + WeaponOffsetPosition + shotDirection * 0.5f;
                break;
            default:
                shotDirection = Direction;
                shotPosition = Position + WeaponOffsetPosition;
                break;
        }
    }

    /// <summary>
    /// Returns a lead offset only on a repeat shot at the same target: the horizontal vector from
    /// its current position to the last recorded one, times the projectile flight time. Last
    /// (0,0,0), now (1,0,0) and flight 0.5 give (-0.5,0,0). A new target resets the record; a first
    /// shot only records.
    /// </summary>
    private Vector3 GetPrediction(EWeaponType weaponType, IAttackable target, float projectileSpeed)
    {
        Vector3 prediction = Vector3.zero;
        if (_lastNearestTarget != null) {
            if (_lastNearestTarget == target) {
                if (_ispredicted) {
                    Vector3 targetShift = _predictionTargetLastPosition - target.Position;
                    targetShift.y = 0;
                    Vector3 shiftDirection = targetShift.normalized;
                    float shiftLength = targetShift.magnitude;
                    float distance = (Position - target.Position).magnitude;
                    float flightTime = 0f;
                    if (distance > 0) {
                        switch (weaponType) {
                            case EWeaponType.Revolver:
                            case EWeaponType.Rifle:
                            case EWeaponType.Shotgun:
                                flightTime = distance / projectileSpeed;
                                break;
                            case EWeaponType.TNT:
                            case EWeaponType.Bow:
                                flightTime = MathHelper.GetFlowTime(45f, projectileSpeed);
                                break;
                            default:
                                _ispredicted = false;
                                flightTime = 0f;
                                break;
                        }
                    }
                    prediction = shiftDirection * shiftLength * flightTime;
                }
                _ispredicted = true;
                _predictionTargetLastPosition = target.Position;
            } else {
                _predictionTargetLastPosition = Vector3.zero;
                _ispredicted = false;
            }
        } else {
            _lastNearestTarget = target;
            _predictionTargetLastPosition = Vector3.zero;
            _ispredicted = false;
        }

        Debug.DrawRay(target.Position, Vector3.up * 3f, Color.blue);
        Debug.DrawRay(prediction + target.Position, Vector3.up * 3f, Color.magenta);
        return prediction;
    }

    /// <summary>
    /// Spends one use of the heal ability for an immediate fix; enemies heal without granting
    /// experience.
    /// </summary>
    public float InstantHeal(float dt, Character patient, float value)
    {
        if (value > 0 && HealSkill.Ability.CanUseAbility) {
            PrimaryState = BaseState.Factory.None;
            patient.AcceptFix(value, IsEnemy ? null : this);
            HealSkill.Ability.UseAbility();
            PrimaryState = BaseState.Factory.Heal;
        }
        return dt;
    }

    /// <summary>
    /// Drains the medkit at HealingSpeed and flushes the buffer every basicHealingTime, trimming
    /// any part above the patient's BaseHp. Speed 10, dt 0.5 and kit 3 give a shift of 3 and 0.2
    /// seconds returned, plus time for any trimmed excess.
    /// </summary>
    public float Heal(float dt, Character patient)
    {
        float canFixfiTime = 0.0f;

        PrimaryState = BaseState.Factory.Heal;
        // Only player-controlled patients are stopped and put under treatment; AI patients keep
        // acting while healed.
        if (patient.PrimaryState != BaseState.Factory.UnderTreatment && !patient.IsAIControlled) {
            Planner.instance.Idle(patient);
            patient.PrimaryState = BaseState.Factory.UnderTreatment;
        }

        float shift = dt * HealSkill.HealingSpeed;
        InvalidateTooltip = true;
        float medkitRest = MedkitHp - shift;
        MedkitHp = medkitRest;
        if (medkitRest <= 0) {
            shift += medkitRest;
            canFixfiTime = -medkitRest / HealSkill.HealingSpeed;
            MedkitHp = 0;
        }

        _healBuffer += shift;

        float originHp = patient.BaseHp;
        float overhealTime = originHp - (patient.Hp + _healBuffer);
        _healingTimer += dt;
        if (_healingTimer >= SpecialModifiersCharacter.Context.basicHealingTime) {
            if (overhealTime < 0) {
                float currentHealBuffer = _healBuffer + overhealTime;
                patient.AcceptFix(currentHealBuffer, IsEnemy ? null : this);
                canFixfiTime += (_healBuffer - currentHealBuffer) / HealSkill.HealingSpeed;
            } else {
                patient.AcceptFix(_healBuffer, IsEnemy ? null : this);
            }
            _healBuffer = 0;
            _healingTimer -= SpecialModifiersCharacter.Context.basicHealingTime;
        }

        return canFixfiTime;
    }

    /// <summary>
    /// Each positive firing grants experience per bullet divided by magazine size, so a magazine's
    /// worth of firings adds up to the configured amount; AI gains none, and a negative result is
    /// reported as 0.
    /// </summary>
    public float ShootTurret(float dt)
    {
        ITargetable targetable = Turret;
        if (targetable != null) {
            float result = targetable.Shoot(dt);
            if (!IsAIControlled && result > 0) {
                float gainExpValue =
                    SpecialModifiersSkills.Context.turretSkillExperiencePerBulletUse / targetable.Weapon.BaseMagazineSize;
                GainExperience(gainExpValue, ESkillKind.Turret);
            }
            return result < 0 ? 0 : result;
        }

        return dt;
    }

    public float RotateTurret(float dt)
    {
        ITargetable targetable = Turret;
        if (targetable != null) {
            targetable.UpdateTargets();
            return targetable.ApplyDirection(dt);
        }
        return dt;
    }

    /// <summary>
    /// Locks the turret onto the target and copies its direction to the character; returns 0, using
    /// the whole step.
    /// </summary>
    public float AimTurret(float dt, ITargeted target)
    {
        ITargetable targetable = Turret;
        if (targetable != null) {
            targetable.SetFollowTarget(target, true);
            Direction = Turret.Direction;
        }
        return 0f;
    }

    /// <summary>
    /// The weapon takes this character as skill provider for the reload. On completion player
    /// characters gain turret experience and go idle; until then the reload state plays and the
    /// character faces the turret as its type requires.
    /// </summary>
    public float ReloadTurret(float dt, Weapon weapon)
    {
        weapon.SkillsProvider = this;
        float result = weapon.Reload(dt);
        if (result > 0) {
            if (!IsAIControlled) {
                GainExperience(SpecialModifiersSkills.Context.turretSkillExperiencePerReload, ESkillKind.Turret);
            }
            PrimaryState = BaseState.Factory.Idle;
        } else {
            PrimaryState = weapon.ReloadState;
            ApplyReloadDirection(weapon);
        }

        return result;
    }

    /// <summary>
    /// Loads coal from the user train's tender up to MaxCargoMass. Max 10, mass 8, speed 30 and dt
    /// 0.1 want 3, cut to 2, and return 1/30 s. When tenders run out, the unfilled part is taken
    /// off the mass and also returned as time; either case stops further loading.
    /// </summary>
    public float CollectFromTender(float dt)
    {
        AcceptToLoad = true;
        PrimaryState = BaseState.Factory.CollectCoal;
        Tender tender = Train.userTrain.Tender;
        if (tender == null)
            return dt;

        float max = MaxCargoMass;
        float mass = CargoMass;
        float wantedShift = CoalCollectFromTenderSpeed * dt;
        dt = 0;
        if (mass + wantedShift > max) {
            float estimatedExcess = (mass + wantedShift) - max;
            dt = estimatedExcess / CoalCollectFromTenderSpeed;
            wantedShift -= estimatedExcess;
            AcceptToLoad = false;
            PrimaryState = BaseState.Factory.None;
        }

        mass += wantedShift;
        float shiftExcess = 0;
        // Each tender whose coal the step fully covers is emptied, and Train.userTrain.Tender is
        // read again; null means no more coal.
        while (wantedShift >= tender.CoalMass) {
            wantedShift -= tender.CoalMass;
            shiftExcess = wantedShift;
            tender.CoalMass = 0;
            tender = Train.userTrain.Tender;
            if (tender == null) {
                AcceptToLoad = false;
                break;
            }
        }

        if (tender != null) {
            shiftExcess = 0;
        } else {
            mass -= shiftExcess;
        }

        CargoMass = mass;
        dt += shiftExcess / CoalCollectFromTenderSpeed;
        return dt;
    }

    /// <summary>
    /// Moves coal from the character into the engine. Cargo 2, speed 30 and dt 0.1 move 2 and
    /// return 1/30 s. Running out grants driving experience, re-enables loading and ends the
    /// action.
    /// </summary>
    public float LoadToFirebox(float dt)
    {
        PrimaryState = BaseState.Factory.LoadCoal;
        TrainEngine engine = Train.userTrain.Locomotive.Engine;
        float currentCargoMass = CargoMass;
        float loadSpeed = LoadToFireboxSpeed;
        float shift = loadSpeed * dt;

        dt = 0;
        if (currentCargoMass - shift < 0) {
            float estimatedExcess = -(currentCargoMass - shift);
            dt = estimatedExcess / loadSpeed;
            shift -= estimatedExcess;
            AcceptToLoad = true;
            GainExperience(SpecialModifiersSkills.Context.driveSkillExperienceByAction, ESkillKind.Driving);
            PrimaryState = BaseState.Factory.None;
        }

        engine.AddCoal(shift);
        CargoMass = currentCargoMass - shift;
        return dt;
    }

    /// <summary>
    /// Spends the repair kit at FixSpeed like Heal spends the medkit; any fix the target could not
    /// absorb and any time after the kit ran dry come back as seconds.
    /// </summary>
    public float Fix(IFixable fixPoint, float dt)
    {
        float shiftExcess = 0;
        float spendShift = FixSkill.FixSpeed;
        PrimaryState = BaseState.Factory.Fix;

        float shift = spendShift * dt;
        InvalidateTooltip = true;
        float repairKitRest = RepairKitHp - shift;
        RepairKitHp = repairKitRest;
        if (repairKitRest <= 0) {
            shift += repairKitRest;
            shiftExcess = -repairKitRest / spendShift;
            RepairKitHp = 0;
        }

        float fixRest = fixPoint.AcceptFix(shift, IsEnemy ? null : this);
        float resultingTime = fixRest / spendShift + shiftExcess;
        return resultingTime;
    }

    /// <summary>
    /// Counts DetachDuration up toward its base value; time past the base is returned and the
    /// duration is held at the base.
    /// </summary>
    public float JointFix(CarriageJoint joint, float dt)
    {
        PrimaryState = BaseState.Factory.JointFix;
        joint.DetachDuration += dt;
        if (joint.DetachDuration > joint.BaseDetachDuration) {
            float excess = joint.DetachDuration - joint.BaseDetachDuration;
            joint.DetachDuration = joint.BaseDetachDuration;
            return excess;
        }
        return 0;
    }

    /// <summary>
    /// Fire takes the step's extinguish amount as damage; whatever it did not need comes back as
    /// seconds.
    /// </summary>
    public float Extinguish(Fire fire, float dt)
    {
        float extinguishSpeed = ExtinguishSkill.ExtinguishSpeed;
        PrimaryState = BaseState.Factory.Extinguish;
        float shift = extinguishSpeed * dt;
        float shiftRest = fire.AcceptDamage(shift, IsEnemy ? null : this);
        return shiftRest / extinguishSpeed;
    }

    /// <summary>
    /// Counts DetachDuration down; dt 0.5 against 0.3 remaining sets it to 0 and returns 0.2.
    /// </summary>
    public float Detach(CarriageJoint joint, float dt)
    {
        PrimaryState = BaseState.Factory.Detach;
        float shift = joint.DetachDuration;
        shift -= dt;
        if (shift <= 0) {
            joint.DetachDuration = 0;
            return -shift;
        }
        joint.DetachDuration = shift;
        return 0;
    }

    /// <summary>
    /// The Behavior setter also records LastBehavior, so both assignments store the same previous
    /// value; the change takes no time.
    /// </summary>
    public float SwitchBehavior(ECharacterBehavior behavior, float dt)
    {
        LastBehavior = Behavior;
        Behavior = behavior;
        return dt;
    }

    public Weapon GetWeaponByType(EWeapon weaponID)
    {
        return _weapons[(int) weaponID];
    }

    /// <summary>
    /// Visitor hooks: the projectile or effect receives this character and applies its own logic to
    /// it.
    /// </summary>
    public void CheckPenetration(IPenetrableVisitor projectile)
    {
        projectile.Visit(this);
    }

    public void AcceptProjectile(IDamageableVisitor projectile)
    {
        projectile.Visit(this);
    }

    public void AcceptEffect(IEffectVisitor effect)
    {
        effect.EffectVisit(this);
    }

    private float _stunTime;

    public void SetStunTime(float stunTime)
    {
        _stunTime = stunTime;
    }

    public bool IsStuned
    {
        get { return _stunTime > 0; }
    }

    /// <summary>
    /// Counts down the stun; while time remains the character stands stunned and uses the whole
    /// step. When dt reaches or passes it, for example 0.3 left and dt 0.5, the character goes idle
    /// and 0.2 is returned.
    /// </summary>
    public float Stun(float dt)
    {
        if (_stunTime - dt > 0) {
            _stunTime -= dt;
            PrimaryState = BaseState.Factory.Stun;
            Pose = ETacticalPointSlotPose.Stand;
            return 0f;
        }
        float resultTime = _stunTime;
        _stunTime = 0f;
        PrimaryState = BaseState.Factory.Idle;
        return dt - resultTime;
    }

    public object Parent
    {
        get { return this; }
    }

    /// <summary>
    /// Morale loss scales with the share of HP lost: 25 of 100 HP at decline rate 40 costs 10
    /// morale. The clamp keeps the loss between 0 and the current morale.
    /// </summary>
    public void AcceptMoraleDamageFromHp(float previousHp, float damage)
    {
        Morale -= Mathf.Clamp(damage / previousHp * MoraleDeclineRate, 0, Morale);
    }

    public void AcceptMoraleDamage(float moraleDamage)
    {
        Morale -= Mathf.Clamp(moraleDamage * MoraleDeclineRate, 0, Morale);
    }

    /// <summary>
    /// Damage is scaled by the survive skill, then reduced by ResistanceBoost as a fraction: 20 at
    /// 0.9 with 0.25 resistance gives 18 - 4.5 = 13.5. It is capped at BaseHp and at the remaining
    /// HP. Surviving allies gain survive experience, and criticals double the morale hit.
    /// </summary>
    public void AcceptDamage(float damage, bool isCritical = false, Vector3 contactPoint = default(Vector3), ExpReceiver receiver = null)
    {
        if (Game.AllowAcceptDamage) {
            IsCriticalDamage = isCritical;
            damage *= SurviveSkill.AcceptDamageCoefficient;
            damage -= damage * ResistanceBoost;
            float remainHp = Hp;
            if (damage > 0 && remainHp > 0) {
                damage = Mathf.Clamp(damage, 0, BaseHp);
                float prevHp = remainHp;
                if (damage > remainHp) {
                    damage = remainHp;
                    remainHp = 0.0f;
                } else {
                    remainHp -= damage;
                }

                bool survived = remainHp > 0.0f;
                if (!IsEnemy && survived) {
                    GainExperience(damage * SpecialModifiersSkills.Context.surviveSkillExperiencePerDamage, 
                        ESkillKind.Survive);
                }

                AcceptMoraleDamageFromHp(prevHp, damage * (isCritical ? 2 : 1));
            }

            // The damage dealer is credited in ExperienceHolder, and a kill shares out the
            // collected experience before Hp is set.
            if (receiver != null) {
                ExperienceHolder.AddValue(receiver.dealer, receiver.skillKind, damage);
                if (remainHp <= 0.0f) {
                    ExperienceHolder.DistributeExperience();
                }
            }

            Hp = remainHp;
        }
    }

    /// <summary>
    /// Only the part above this frame's highest fire damage counts: fires of 5 then 8 apply 5 then
    /// 3, scaled by FireAcceptCoefficient.
    /// </summary>
    public void AcceptFireDamage(float damage)
    {
        if (damage > _maxFireDamage) {
            AcceptDamage((damage - _maxFireDamage) * ExtinguishSkill.FireAcceptCoefficient, false);
            _maxFireDamage = damage;
        }
    }

    public void Evade()
    {
        if (OnEvade != null) {
            OnEvade();
        }
    }

    /// <summary>
    /// Experience goes to the healer for the requested amount, not the amount restored. HP is
    /// capped at BaseHp and snapped to full above 99%; the overflow is returned, for example 5 when
    /// 15 is added to 90 of 100.
    /// </summary>
    public float AcceptFix(float hp, IExperienceReceiver receiver = null)
    {
        float hpLimit = BaseHp;
        if (receiver != null) {
            float gainExperience = hp * SpecialModifiersSkills.Context.healSkillExperiencePerHP;
            receiver.GainExperience(gainExperience, ESkillKind.Heal);
        }
        float restoringHp = Hp + hp;
        float result = restoringHp > hpLimit ? hpLimit : restoringHp;
        Hp = result;
        if (Hp > BaseHp * 0.99) {
            Hp = BaseHp;
        }
        return restoringHp - result;
    }

    public void DisposeFixPoint(FixPoint fixPoint)
    {
    }

    /// <summary>
    /// Cannon and howitzer loaders turn a quarter turn about the vertical axis from the turret
    /// direction; gatling loaders face the turret.
    /// </summary>
    private void ApplyReloadDirection(Weapon weapon)
    {
        ITargetable turret = Turret;
        switch (weapon.WeaponType) {
            case EWeaponType.CannonTurret:
            case EWeaponType.HowitzerTurret:
                Vector3 dir = (turret.Position - Position).normalized;
                Direction = new Vector3(-dir.z, dir.y, dir.x);
                break;
            case EWeaponType.GatlingTurret:
                Direction = (turret.Position - Position).normalized;
                break;
        }
    }

    public void ResetState()
    {
        if (PrimaryState == BaseState.Factory.UnderRepair) {
            PrimaryState = BaseState.Factory.Enabled;
        }
    }

    /// <summary>
    /// Goes through the Hp setter, which starts death handling unless it is already under way.
    /// </summary>
    public void Kill()
    {
        Hp = 0;
    }

    /// <summary>
    /// Per-frame update. Morale, the ability cooldown and potions are advanced first. Then come
    /// collider scaling, stamina regrowth when not walking or running, and the primary weapon slot.
    /// Last, boosters with a positive TTL age and are dropped at zero; boosters with a TTL at or
    /// below zero are never aged.
    /// </summary>
    public override void Update(float dt)
    {
        _maxFireDamage = 0f;
        UpdateMorale(dt);
        UpdateSkills(dt);
        UpdateProperties(dt);

        if (Game.IsAction && IsEnemy && !IsConnectedToCarriage) {
            Carriage nearestCarriage = Train.userTrain.NearestCarriage(Position, true);
            if (nearestCarriage != null) {
                SpecialModifiersCharacterContext c = SpecialModifiersCharacter.Context;
                float distance = Vector3.Distance(Position, nearestCarriage.Position);
                // Distance is clamped to the configured band and mapped to 0 to 1: band 10 to 30
                // and distance 20 give 0.5.
                HitColliderScaleFactor = (Mathf.Clamp(distance, c.minColliderScaleDistance, c.maxColliderScaleDistance) - c.minColliderScaleDistance) / (c.maxColliderScaleDistance - c.minColliderScaleDistance);
            }
        } else {
            HitColliderScaleFactor = 0;
        }

        if (Stamina < BaseStamina && (PrimaryState != BaseState.Factory.Walk && PrimaryState != BaseState.Factory.Run)) {
            Stamina += SpecialModifiersCharacter.Context.characterStaminaGrowthCoefficient * dt;
        }

        UpdateWeapon(dt, EWeapon.PrimaryWeapon);

        for (int i = _boosters.Count - 1; i >= 0; i--) {
            if (_boosters[i].TTL > 0) {
                _boosters[i].TTL -= dt;
                if (_boosters[i].TTL <= 0) {
                    _boosters.Remove(_boosters[i]);
                }
            }
        }
    }

    /// <summary>
    /// Removes the belt and inventory from the item manager and tells the person pool, then
    /// unsubscribes the slot callbacks. Both weapons are then destroyed, and targets, boosters and
    /// skill callbacks are released before the base teardown.
    /// </summary>
    public override void Destroy()
    {
        if (Game.itemManager != null) {
            if (Belt != null) {
                Belt.Clear();
                Game.itemManager.Remove(Belt);
            }
            if (Inventory != null) {
                Game.itemManager.Remove(Inventory);
            }
        }

        if (Game.personPool != null) {
            Game.personPool.OnCharacterDestroy(this);
        }

        PrimaryWeaponItemHolder.OnAddItem -= OnSetPrimaryWeapon;
        PrimaryWeaponItemHolder.OnRemoveItem -= OnRemovePrimaryWeapon;

        SecondaryWeaponItemHolder.OnAddItem -= OnSetSecondaryWeapon;
        SecondaryWeaponItemHolder.OnRemoveItem -= OnRemoveSecondaryWeapon;
        SecondaryWeaponItemHolder.OnAfterRemoveItem -= OnAfterRemoveSecondaryWeapon;

        if (Game.itemManager != null) {
            if (MeleeWeapon != null) {
                Game.itemManager.Remove(MeleeWeapon);
                MeleeWeapon.Destroy();
                MeleeWeapon = null;
            }
            if (RangedWeapon != null) {
                Game.itemManager.Remove(RangedWeapon);
                RangedWeapon.Destroy();
                RangedWeapon = null;
            }
        }

        if (WaypointTarget != null) {
            WaypointTarget.BaseRelease();
            WaypointTarget = null;
        }

        // Mini-game data is cleared only when it has a target to release.
        if (MiniGameData != null) {
            if (MiniGameData.Target != null) {
                MiniGameData.Target.BaseRelease();
                MiniGameData.Target = null;
                MiniGameData = null;
            }
        }

        if (_boosters != null) {
            for (int i = 0, count = _boosters.Count; i < count; i++) {
                _boosters[i] = null;
            }
        }
        ClearSkills();
        base.Destroy();
    }

    /// <summary>
    /// A character with an assigned doctor clears that doctor's TargetId so the doctor stops
    /// treating it.
    /// </summary>
    public override void PrepareDestroy()
    {
        base.PrepareDestroy();
        if(DoctorId != InvalidTarget) {
            Character doc = CharacterManager.instance.GetById(DoctorId);
            if(doc != null) {
                doc.TargetId = InvalidTarget;
            }
            DoctorId = InvalidTarget;
        }
    }

	/// <summary>
	/// Only the matching slot is cleared; a character already moved to another slot keeps it.
	/// </summary>
	public void DetachFromSlot(int slotId)
	{
		if (SlotId == slotId) {
			SlotId = InvalidTarget;
		}
	}

    protected override string DebugString()
    {
        return Name + " / " + ContextUri + " / id = " + Id + " / ParId = " + ParentId;
    }

    public bool IsBoosterPresent(IBooster booster)
    {
        for (int i = 0, count = _boosters.Count; i < count; i++) {
            if (_boosters[i] == booster) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds the booster only if it is not present, and returns whether morale is below BaseMorale
    /// whether or not it was added.
    /// </summary>
    public bool AddMoraleBooster(MoraleBooster booster)
    {
        if (!_boosters.Contains(booster)) {
            AddBooster(booster);
        }
        return Morale < BaseMorale;
    }

    /// <summary>
    /// No duplicate check here, unlike AddMoraleBooster; the same booster added twice counts twice
    /// in every product.
    /// </summary>
    public void AddBooster(IBooster booster)
    {
        _boosters.Add(booster);
    }

    public void RemoveBooster(IBooster booster)
    {
        if (_boosters != null) {
            _boosters.Remove(booster);
        }
    }

    #region Perks
    /// <summary>
    /// Uses the global perk storage unless another is given, and re-applies each stored perk list
    /// against its matching storage. skillsPerkList is not replayed here.
    /// </summary>
    public void InitPerks(PerkStorage storage = null)
    {
        PerkStorage usedPerkStorage = storage ?? SpecialModifiersSkills.Context.perkStorage;
        InitPerksInternal(this, usedPerkStorage.attributePerks, attributePerkList);
        InitPerksInternal(this, usedPerkStorage.specialAbilityCharacterPerks, specialCharacterPerkList);
        InitPerksInternal(this, usedPerkStorage.specialAbilityWeaponPerks, specialWeaponPerkList);
        InitPerksInternal(this, usedPerkStorage.specialAbilitySkillSpeedPerks, skillGrowSpeedPerkList);
    }

    /// <summary>
    /// Inactive perks are ignored. An active perk draws a new PerkSeed from the low 16 bits of the
    /// clock, which changes the next GeneratePerkDistribution. It also moves _gainLevel forward,
    /// which resets Develop's count of levels since the last perk. Stored types are recorded by
    /// index; the others apply directly.
    /// </summary>
    public void AddPerk(IPerk perk)
    {
        if (perk.IsActive) {
			int currentTime = (int)(DateTime.Now.Ticks & 0xffff);
            _perkSeed = Game.random.Range(0, currentTime);
            _gainLevel += SpecialModifiersSkills.Context.perkDistributionFrequenzy;
             
            switch (perk.PerkType) {
                case EPerkType.AttributeIncreasePerk:
                    AddPerkInternal(this, (AttributeIncreasePerk)perk, SpecialModifiersSkills.Context.perkStorage.attributePerks, attributePerkList);
                    break;
                case EPerkType.SkillGrowPerk:
                    AddPerkInternal(this, (SkillGrowPerk)perk, SpecialModifiersSkills.Context.perkStorage.skillPerks, skillsPerkList);
                    break;
                case EPerkType.SpecialAbilityCharacterPerk:
                    AddPerkInternal(this, (SpecialAbilityCharacterPerk)perk, SpecialModifiersSkills.Context.perkStorage.specialAbilityCharacterPerks, specialCharacterPerkList);
                    break;
                case EPerkType.SpecialAbilityWeaponPerk:
                    AddPerkInternal(this, (SpecialAbilityWeaponPerk)perk, SpecialModifiersSkills.Context.perkStorage.specialAbilityWeaponPerks, specialWeaponPerkList);
                    break;
                case EPerkType.SkillGrowSpeedPerk:
                    AddPerkInternal(this, (SpecialAbilitySkillGrowSpeedPerk)perk, SpecialModifiersSkills.Context.perkStorage.specialAbilitySkillSpeedPerks, skillGrowSpeedPerkList);
                    SetSkillsGrowSpeed();
                    break;
                case EPerkType.ExperiencePerk: // No storage
                    perk.ApplyPerk(this);
                    break;
                case EPerkType.OtherPerks:  // No storage
                    perk.ApplyPerk(this);
                    break;
            }
        }
    }

    public CharacterWeaponPerkModifiers MeleeWeaponPerksModifiers { get; set; }
    public CharacterWeaponPerkModifiers RangeWeaponPerksModifiers { get; set; }
    public CharacterPerkModifiers PerkModifiers { get; set; }
    public CharacterSkillGrowSpeedModifier[] SkillGrowSpeedModifiers { get; set; }
    private static bool _drawDebug = false;
    private static ESkillKind[] botSkills = new ESkillKind[]{ESkillKind.Revolver, ESkillKind.Rifle, ESkillKind.Melee, ESkillKind.Bow};

    /// <summary>
    /// Applies the perk, then records it by its index in storage. An existing entry's count goes up
    /// and a new entry starts at 1. A perk not in storage is applied but not recorded.
    /// </summary>
    private static void AddPerkInternal<T>(Character character, T perk, IList<T> storage, IList<ValuePair> characterStorage) where T : Perk
    {
        if (perk.isActive) {
            perk.ApplyPerk(character);
            int index = storage.IndexOf(perk);
            bool foundPerk = false;

            if (index != -1) {
                for (int i = 0; i < characterStorage.Count; i++) {
                    ValuePair value = characterStorage[i];
                    if (value.index == index) {
                        value.value++;
                        foundPerk = true;
                        break;
                    }
                }

                if (!foundPerk) {
                    ValuePair spc = new ValuePair { index = index, value = 1 };
                    characterStorage.Add(spc);
                }
            }
        }
    }

    /// <summary>
    /// A perk earned n times is applied n times. Entries pointing at inactive perks are removed
    /// after the loop, so the list is not changed while being walked. Out-of-range indices are
    /// logged and kept.
    /// </summary>
    private static void InitPerksInternal<T>(Character character, IList<T> storage, IList<ValuePair> perkIndexStorage) where T : Perk
    {
        var removePerkIndexStorage = new List<ValuePair>();
        //apply active perks
        for (int i = 0; i < perkIndexStorage.Count; ++i) {
            ValuePair value = perkIndexStorage[i];
            if (value.index < storage.Count) {
                T perk = storage[value.index];
                if (perk.isActive) {
                    for (int j = 0; j < value.value; j++) //if a perk is earned multiple times, then add it several times
                    {
                        perk.ApplyPerk(character);
                    }
                } else {
                    removePerkIndexStorage.Add(value);
                }
            } else {
                Debug.LogWarning("[CharacterPerks :: InitPerks] Perk in " + storage + " with index " + value.index + " does not exist!");
            }
        }

        for (int i = 0; i < removePerkIndexStorage.Count; ++i) {
            perkIndexStorage.Remove(removePerkIndexStorage[i]);
        }
    }

    /// <summary>
    /// Builds the perk offer from PerkSeed, so the same seed gives the same offer. One perk comes
    /// from a random special or other pool, with one retry in another pool. Attribute and skill
    /// pools then fill up to onDistributePerksCount, and the result is shuffled under the same
    /// seed.
    /// </summary>
    public IPerk[] GeneratePerkDistribution()
    {
        Game.random.PushSeed(PerkSeed);

        SpecialModifiersSkillsContext context = SpecialModifiersSkills.Context;
        List<IPerk> perkStorage = new List<IPerk>();
        List<List<IPerk>> storageCreator = new List<List<IPerk>>();

        int generatedPerksCount = 0;
        storageCreator.Add(new List<IPerk>(context.perkStorage.GetActiveSpecialAbilityCharacterPerks(this)));
        storageCreator.Add(new List<IPerk>(context.perkStorage.GetActiveSpecialAbilityWeaponPerks(this)));
        storageCreator.Add(new List<IPerk>(context.perkStorage.GetActiveOtherPerks(this)));

        int randomIdx = Game.random.Range(0, storageCreator.Count);
        IPerk perk = GetRandomPerkFromStorage(storageCreator[randomIdx]);

        if (perk == null) {
            storageCreator.RemoveAt(randomIdx);
            randomIdx = Game.random.Range(0, storageCreator.Count);
            perk = GetRandomPerkFromStorage(storageCreator[randomIdx]);
        }

        if (perk != null) {
            perkStorage.Add(perk);
            generatedPerksCount++;
        }

        storageCreator.Clear();
        storageCreator.Add(context.perkStorage.GetActiveAttributeIncreasePerks(this));
        storageCreator.Add(context.perkStorage.GetActiveSkillPerks(this));

        int noPerkCounter = 0;

        // The attribute and skill pools fill the rest up to onDistributePerksCount. The counter
        // stops the loop after 100 picks that add no new perk.
        while (generatedPerksCount < context.onDistributePerksCount && noPerkCounter < 100) {
            int storageIdx = Game.random.Range(0, storageCreator.Count);
            List<IPerk> storage = storageCreator[storageIdx];

            if (storage.Count > 0) {
                IPerk newPerk = GetRandomPerkFromStorage(storage);

                if (newPerk != null && !perkStorage.Contains(newPerk)) {
                    perkStorage.Add(newPerk);
                    generatedPerksCount++;
                }
                else {
                    noPerkCounter++;
                }
            }
            else {
                noPerkCounter++;
            }
        }

        // The seed is pushed again so the shuffle below is also fixed by PerkSeed.
        Game.random.PushSeed(PerkSeed);
        MathHelper.RndPermutation(perkStorage);

        return perkStorage.ToArray();
    }

    /// <summary>
    /// Picks random perks until CanAcceptPerk allows one. Each rejected perk is removed from the
    /// list passed in, so after storageCount rejections the list is empty and null is returned.
    /// </summary>
    private IPerk GetRandomPerkFromStorage(List<IPerk> storage)
    {
        if (storage.Count > 0) {
            int storageCount = storage.Count;
            int tries = 0;
            IPerk perk = storage[Game.random.Range(0, storage.Count)];

            while (PerkStorage.CanAcceptPerk(this, perk) == false && tries < storageCount) {
                storage.Remove(perk);
                if (storage.Count > 0) {
                    perk = storage[Game.random.Range(0, storage.Count)];
                }
                else {
                    perk = null;
                }
                tries ++;
            }

            return perk;
        }
        return null;
    }
    #endregion

    /// <summary>
    /// Set in UpdateIntellect from base plus perk intellect; potion intellect does not add slots.
    /// </summary>
    public int MaxSkillSlotsCount { get; private set; }

    public List<IConsumable> ConsumedPotions {
        get { return _consumedPotions; }
    }

    public float EvasionAmplifier { get; private set; }
    public float MeleeWeaponStrengthDamageCoef { get; private set; }
    public float ThrowDistanceAmplifier { get; private set; }
    public float RangeWeaponAgilityEffectiveRangeCoef { get; private set; }
    public float IntellectCriticalChanceAmplifier { get; private set; }
    public float WeaponReloadTimeCoefficient { get; private set; }

    /// <summary>
    /// The strength tooltip shows the caption, a potion bonus row with the time left on the first
    /// strength potion, and the melee damage and throw range bonuses, each shown only when
    /// different from neutral.
    /// </summary>
    public List<ItemInfo> GetStrengthInfo()
    {
        List<ItemInfo> itemInfo = new List<ItemInfo>();
        itemInfo.Add(new ItemInfo(StrengthDescriptionString.Localize(ELCategory.Tooltip), string.Empty, ItemInfo.Type.Caption));
        itemInfo.Add(ItemInfo.EmptyLine);
        
        if(StrengthBoost > 0)
        {
            float boosterTime = 0f;
            for(int i = 0; i < _consumedPotions.Count; ++i)
            {
                if(_consumedPotions[i].StrengthBoost > 0f)
                {
                    boosterTime = _consumedPotions[i].TTL;
                    break;
                }
            }
            itemInfo.Add(new ItemInfo("Bonus from potion".Localize(ELCategory.Person),
                ("+" + StrengthBoost).SetColor(positiveColor) + " " + "POTION_TOOLTIP_left".Localize(ELCategory.Tooltip) + " " + UIHelper.TimeToStringAdv(boosterTime), ItemInfo.Type.Basic));
        }
        
        // The stored coefficient is a multiplier around 1, so 1.15 is shown as +15% and 0.9 as
        // -10% in the negative color.
        if (MathHelper.AreFloatsNotEqual(MeleeWeaponStrengthDamageCoef, 1f)) {
            float meleeWeaponStrengthDamageCoef = MeleeWeaponStrengthDamageCoef - 1f;
            string plusMeleeWeaponStrengthDamageCoef = meleeWeaponStrengthDamageCoef > 0 ? "+" : string.Empty;
            itemInfo.Add(new ItemInfo(MeleeWeaponDamageString.Localize(ELCategory.Person),
                (plusMeleeWeaponStrengthDamageCoef + UIHelper.PercentToStringAdv(meleeWeaponStrengthDamageCoef, true)).
                    SetColor(meleeWeaponStrengthDamageCoef > 0 ? positiveColor : negativeColor), ItemInfo.Type.Basic));
        }

        if (MathHelper.AreFloatsNotEqual(ThrowDistanceAmplifier,0f))
        {
            string plusThrowDistanceAmplifier = ThrowDistanceAmplifier > 0 ? "+" : string.Empty;
            itemInfo.Add(new ItemInfo(ThrowDistanceString.Localize(ELCategory.Person),
                (plusThrowDistanceAmplifier + UIHelper.DistanceToString(ThrowDistanceAmplifier, true)).
                    SetColor(ThrowDistanceAmplifier > 0 ? positiveColor : negativeColor), ItemInfo.Type.Basic));
        }

        return itemInfo;
    }

    /// <summary>
    /// Tooltip comparing strength values curr and next. HP is strength times hpCoefficient, without
    /// the survive-skill part: 10, 5 and 6 give 60 with "(+10)". Differences are shown in the
    /// positive color whatever their sign.
    /// </summary>
    public List<ItemInfo> CompareStrengthInfo(int curr, int next)
    {
        List<ItemInfo> itemInfo = new List<ItemInfo>();
        
        itemInfo.Add(new ItemInfo(StrengthDescriptionString.Localize(ELCategory.Tooltip), string.Empty, ItemInfo.Type.Caption));
        itemInfo.Add(ItemInfo.EmptyLine);
        
        SpecialModifiersCharacterContext context = SpecialModifiersCharacter.Context;
        
        float currentHp = curr * context.hpCoefficient;
        float nextHp = next * context.hpCoefficient;
        float diffHP = nextHp - currentHp;
        string diffString = string.Empty;
        if (MathHelper.AreFloatsNotEqual(diffHP,0f))
        {
            diffString = ("(+" + diffHP + ")").SetColor(positiveColor);
        }
        itemInfo.Add(new ItemInfo(
            "BASE HP FROM STRENGTH".Localize(ELCategory.Person),
            nextHp.ToString().SetColor(captionColor),
            diffString));

        // Despite their names, these hold the strength difference from baseAveragedStrength, which
        // drives the melee damage and throw range rows.
        int agilityBonus = curr - SpecialModifiersSkills.Context.baseAveragedStrength;
        int nextAgilityBonus = next - SpecialModifiersSkills.Context.baseAveragedStrength;

        float currentMeleeDamage = agilityBonus * context.meleeWeaponStrengthDamageCoefficient;
        float nextMeleeDamage = nextAgilityBonus * context.meleeWeaponStrengthDamageCoefficient;
        float diffMeleeDamage = nextMeleeDamage - currentMeleeDamage;
        string diffMeleeDamageString = string.Empty;
        if (MathHelper.AreFloatsNotEqual(diffMeleeDamage, 0f))
        {
            string diffMeleeDamageSign = diffMeleeDamage > 0 ? "+" : string.Empty;
            diffMeleeDamageString = ("(" + diffMeleeDamageSign + UIHelper.PercentToStringFormat(diffMeleeDamage,"F1", true) + ")").SetColor(positiveColor);
        }

        string nextMeleeDamageSign = nextMeleeDamage > 0 ? "+" : string.Empty;
        itemInfo.Add(new ItemInfo(
            MeleeWeaponDamageString.Localize(ELCategory.Person),
            (nextMeleeDamageSign + UIHelper.PercentToStringFormat(nextMeleeDamage,"F1", true)).SetColor(captionColor),
            diffMeleeDamageString));

        float currentThrowDistance = agilityBonus * context.throwDistanceStrengthCoefficient;
        float nextThrowDistance = nextAgilityBonus * context.throwDistanceStrengthCoefficient;
        float diffEvasion = nextThrowDistance - currentThrowDistance;
        string diffThrowDistanceString = string.Empty;
        if (MathHelper.AreFloatsNotEqual(diffEvasion,0f))
        {
            string diffThrowDistanceSign = diffEvasion > 0 ? "+" : string.Empty;
            diffThrowDistanceString = ("(" + diffThrowDistanceSign + UIHelper.DistanceToString(diffEvasion, true) + ")").SetColor(positiveColor);
        }

        nextMeleeDamageSign = nextThrowDistance > 0 ? "+" : string.Empty;
        itemInfo.Add(new ItemInfo(
            ThrowDistanceString.Localize(ELCategory.Person),
            (nextMeleeDamageSign + UIHelper.DistanceToString(nextThrowDistance, true)).SetColor(captionColor),
            diffThrowDistanceString));
        

        return itemInfo;
    }

    /// <summary>
    /// The agility tooltip: a booster bonus row with the time left on the first agility potion, the
    /// reload-time change around 1, and the current evasion when non-zero.
    /// </summary>
    public List<ItemInfo> GetAgilityInfo()
    {
        List<ItemInfo> itemInfo = new List<ItemInfo>();
        itemInfo.Add(new ItemInfo(AgilityDescriptionString.Localize(ELCategory.Tooltip), string.Empty, ItemInfo.Type.Caption));
        itemInfo.Add(ItemInfo.EmptyLine);
        
        if(AgilityBoost > 0)
        {
            float boosterTime = 0f;
            for(int i = 0; i < _consumedPotions.Count; ++i)
            {
                if(_consumedPotions[i].AgilityBoost > 0f)
                {
                    boosterTime = _consumedPotions[i].TTL;
                    break;
                }
            }
            itemInfo.Add(new ItemInfo("Bonus from booster".Localize(ELCategory.Person),
                ("+" + AgilityBoost).SetColor(positiveColor) + " " + "left".Localize(ELCategory.Tooltip) + " " + UIHelper.TimeToStringAdv(boosterTime), ItemInfo.Type.Basic));
        }

        if (MathHelper.AreFloatsNotEqual(WeaponReloadTimeCoefficient, 1f)) {
            float weaponReloadTimeCoefficient = WeaponReloadTimeCoefficient - 1f;
            string plusWeaponReloadTimeCoefficient = weaponReloadTimeCoefficient > 0 ? "+" : string.Empty;
            itemInfo.Add(new ItemInfo(ReloadTimeString.Localize(ELCategory.UGUI),
                (plusWeaponReloadTimeCoefficient + UIHelper.PercentToStringAdv(weaponReloadTimeCoefficient, true)).
                    SetColor(weaponReloadTimeCoefficient > 0 ? positiveColor : negativeColor), ItemInfo.Type.Basic));
        }

        if (MathHelper.AreFloatsNotEqual(Evasion,0f)) {
            itemInfo.Add(new ItemInfo("EVASION".Localize(ELCategory.Person), UIHelper.PercentToStringAdv(Evasion, true).SetColor(positiveColor), ItemInfo.Type.Basic));
        }
        return itemInfo;
    }

    public List<ItemInfo> GetEvasionInfo(float bonus)
    {
        List<ItemInfo> itemInfo = new List<ItemInfo>();
        itemInfo.Add(new ItemInfo("EVASION".Localize(ELCategory.Person), ("+" + UIHelper.PercentToStringFormat(bonus, "F1", true)).SetColor(positiveColor), ItemInfo.Type.Basic));
        return itemInfo;
    }

    public List<ItemInfo> GetRegenerationInfo(float regenerationValue)
    {
        List<ItemInfo> itemInfo = new List<ItemInfo>();
        itemInfo.Add(new ItemInfo("HP REGENERATION".Localize(ELCategory.Tooltip), ("+" + UIHelper.HealHoursSpeedToString(regenerationValue)).SetColor(positiveColor), ItemInfo.Type.Basic));

        return itemInfo;
    }

    /// <summary>
    /// Labels follow the modifier type; any other type leaves them empty. Only positive amplifiers
    /// produce rows.
    /// </summary>
    public List<ItemInfo> GetWeaponPerksInfo(CharacterWeaponPerkModifiers modifier, EWeaponPerkModifierType modifierType)
    {
        string weaponAttackRange = string.Empty;
        string weaponCriticalDamageChance = string.Empty;
        string weaponDamage = string.Empty;
        
        List<ItemInfo> itemInfo = new List<ItemInfo>();
        if(modifierType == EWeaponPerkModifierType.MeleeWeaponPerkModifier) {
            weaponAttackRange = "MELEE WEAPON ATTACK RANGE".Localize(ELCategory.Person);
            weaponCriticalDamageChance = "MELEE WEAPON CRITICAL CHANCE".Localize(ELCategory.Person);
            weaponDamage = MeleeWeaponDamageString.Localize(ELCategory.Person);
        }
        if(modifierType == EWeaponPerkModifierType.RangeWeaponPerkModifier) {
            weaponAttackRange = "RANGE WEAPON ATTACK RANGE".Localize(ELCategory.Person);
            weaponCriticalDamageChance = "RANGE WEAPON CRITICAL CHANCE".Localize(ELCategory.Person);
            weaponDamage = "RANGE WEAPON DAMAGE BONUS".Localize(ELCategory.Person);
        }

        if (modifier.weaponAttackRangeAmplifier > 0) {
            itemInfo.Add(new ItemInfo(weaponAttackRange, ("+" + UIHelper.DistanceToString(modifier.weaponAttackRangeAmplifier, true)).SetColor(positiveColor), ItemInfo.Type.Basic));
        }

        if (modifier.weaponCriticalDamageChanceAmplifier > 0) {
            itemInfo.Add(new ItemInfo(weaponCriticalDamageChance, ("+" + UIHelper.PercentToStringFormat(modifier.weaponCriticalDamageChanceAmplifier, "F1", true)).SetColor(positiveColor), ItemInfo.Type.Basic));
        }

        if (modifier.weaponDamageAmplifier > 0) {
            itemInfo.Add(new ItemInfo(weaponDamage, ("+" + modifier.weaponDamageAmplifier).SetColor(positiveColor), ItemInfo.Type.Basic));
        }

        return itemInfo;
    }

    /// <summary>
    /// Reload time is measured against baseAveragedAgility, while evasion is agility times
    /// evasionCoefficient with no baseline.
    /// </summary>
    public List<ItemInfo> CompareAgilityInfo(int curr, int next)
    {
        List<ItemInfo> itemInfo = new List<ItemInfo>();

        itemInfo.Add(new ItemInfo(AgilityDescriptionString.Localize(ELCategory.Tooltip), string.Empty, ItemInfo.Type.Caption));
        itemInfo.Add(ItemInfo.EmptyLine);

        SpecialModifiersCharacterContext context = SpecialModifiersCharacter.Context;

        int agilityBonus = curr - SpecialModifiersSkills.Context.baseAveragedAgility;
        int nextAgilityBonus = next - SpecialModifiersSkills.Context.baseAveragedAgility;

        float currentReloadTimeCoefficient = agilityBonus * context.agilityWeaponReloadTimeCoefficient;
        float nextReloadTimeCoefficient = nextAgilityBonus * context.agilityWeaponReloadTimeCoefficient;
        float diffReloadTimeCoefficient = nextReloadTimeCoefficient - currentReloadTimeCoefficient;
        string diffReloadTimeCoefficientString = string.Empty;
        if (MathHelper.AreFloatsNotEqual(diffReloadTimeCoefficient, 0f))
        {
            string diffReloadTimeCoefficientSign = diffReloadTimeCoefficient > 0 ? "+" : string.Empty;
            diffReloadTimeCoefficientString = ("(" + diffReloadTimeCoefficientSign + UIHelper.PercentToStringFormat(diffReloadTimeCoefficient,"F1", true) + ")").SetColor(positiveColor);
        }

        string nextSignWeaponReloadTimeCoefficient = nextReloadTimeCoefficient > 0 ? "+" : string.Empty;
        itemInfo.Add(new ItemInfo(
            ReloadTimeString.Localize(ELCategory.UGUI),
            (nextSignWeaponReloadTimeCoefficient + UIHelper.PercentToStringFormat(nextReloadTimeCoefficient,"F1", true)).SetColor(captionColor),
            diffReloadTimeCoefficientString));

        float currentEvasion = curr * context.evasionCoefficient;
        float nextEvasion = next * context.evasionCoefficient;
        float diffEvasion = nextEvasion - currentEvasion;
        string diffEvasionString = string.Empty;
        if (MathHelper.AreFloatsNotEqual(diffEvasion,0f))
        {
            string diffEvasionSign = diffEvasion > 0 ? "+" : string.Empty;
            diffEvasionString = ("(" + diffEvasionSign + UIHelper.PercentToStringFormat(diffEvasion,"F1", true) + ")").SetColor(positiveColor);
        }

        string nextEvasionSign = nextEvasion > 0 ? "+" : string.Empty;
        itemInfo.Add(new ItemInfo(
            "EVASION".Localize(ELCategory.UGUI),
            (nextEvasionSign + UIHelper.PercentToStringFormat(nextEvasion,"F1", true)).SetColor(captionColor),
            diffEvasionString));

        return itemInfo;
    }

    /// <summary>
    /// Like the other tooltips, but the skill-slot row is always added, even when the value has not
    /// changed.
    /// </summary>
    public List<ItemInfo> GetIntellectInfo()
    {
        List<ItemInfo> itemInfo = new List<ItemInfo>();

        itemInfo.Add(new ItemInfo(IntellectDescriptionString.Localize(ELCategory.Tooltip), string.Empty, ItemInfo.Type.Caption));
        itemInfo.Add(ItemInfo.EmptyLine);
        if(IntellectBoost > 0)
        {
            float boosterTime = 0f;
            for(int i = 0; i < _consumedPotions.Count; ++i)
            {
                if(_consumedPotions[i].IntellectBoost > 0f)
                {
                    boosterTime = _consumedPotions[i].TTL;
                    break;
                }
            }
            itemInfo.Add(new ItemInfo("Bonus from booster".Localize(ELCategory.Person),
                ("+" + IntellectBoost).SetColor(positiveColor) + " " + "left".Localize(ELCategory.Tooltip) + " " + UIHelper.TimeToStringAdv(boosterTime), ItemInfo.Type.Basic));
        }
        
        if (MathHelper.AreFloatsNotEqual(IntellectCriticalChanceAmplifier, 0f)) {
            string sponCriticalChance = IntellectCriticalChanceAmplifier > 0f ? "+" : string.Empty;
            itemInfo.Add(new ItemInfo(WeaponCriticalChanceString.Localize(ELCategory.Person),
                (sponCriticalChance + UIHelper.PercentToStringAdv(IntellectCriticalChanceAmplifier, true))
                .SetColor(IntellectCriticalChanceAmplifier > 0 ? positiveColor : negativeColor), ItemInfo.Type.Basic));
        }
        
        itemInfo.Add(new ItemInfo(
            SkillSlotsCountString.Localize(ELCategory.Person),
            MaxSkillSlotsCount.ToString().SetColor(positiveColor), ItemInfo.Type.Basic));

        return itemInfo;
    }

    /// <summary>
    /// Critical chance follows the intellect difference from baseAveragedIntellect; slot counts
    /// come from the intellect table for curr and next.
    /// </summary>
    public List<ItemInfo> CompareIntellectInfo(int curr, int next)
    {
        List<ItemInfo> itemInfo = new List<ItemInfo>();

        itemInfo.Add(new ItemInfo(IntellectDescriptionString.Localize(ELCategory.Tooltip), string.Empty, ItemInfo.Type.Caption));
        itemInfo.Add(ItemInfo.EmptyLine);

        SpecialModifiersCharacterContext context = SpecialModifiersCharacter.Context;

        int agilityBonus = curr - SpecialModifiersSkills.Context.baseAveragedIntellect;
        int nextAgilityBonus = next - SpecialModifiersSkills.Context.baseAveragedIntellect;

        float currentSpotChance = agilityBonus * context.intellectCriticalChanceHitPerlevel;
        float nextSpotChance = nextAgilityBonus * context.intellectCriticalChanceHitPerlevel;
        float diffSpotChance = nextSpotChance - currentSpotChance;
        string diffSpotChanceString = string.Empty;
        if (MathHelper.AreFloatsNotEqual(diffSpotChance, 0f))
        {
            string diffSpotChanceSign = diffSpotChance > 0 ? "+" : string.Empty;
            diffSpotChanceString = ("(" + diffSpotChanceSign + UIHelper.PercentToStringAdv(diffSpotChance, true) + ")").SetColor(positiveColor);
        }

        string nextSignSpotChance = nextSpotChance > 0 ? "+" : string.Empty;
        itemInfo.Add(new ItemInfo(
            WeaponCriticalChanceString.Localize(ELCategory.Person),
            (nextSignSpotChance + UIHelper.PercentToStringAdv(nextSpotChance, true)) .SetColor(captionColor),
            diffSpotChanceString));


        int currentSkillSlots = SpecialModifiersSkills.Context.GetSkillSlotsByIntellect(curr);
        int nextSkillSlots = SpecialModifiersSkills.Context.GetSkillSlotsByIntellect(next);
        int diffSkillSlots = nextSkillSlots - currentSkillSlots;
        string diffSkillSlotsString = string.Empty;
        if (MathHelper.AreFloatsNotEqual(diffSkillSlots,0f))
        {
            diffSkillSlotsString = ("(+" + diffSkillSlots + ")").SetColor(positiveColor);
        }
        itemInfo.Add(new ItemInfo(
            SkillSlotsCountString.Localize(ELCategory.Person),
            nextSkillSlots.ToString().SetColor(captionColor),
            diffSkillSlotsString));
        return itemInfo;
    }

    public int OriginStrength { get { return _strength; } }
    public int OriginAgility { get { return _agility; } }
    public int OriginWillpower { get { return _will; } }
    public int OriginIntellect { get { return _intellect; } }
    public float BaseMorale { get; private set; }

    /// <summary>
    /// Non-positive values are ignored, so these setters cannot take a perk bonus back to 0; each
    /// accepted value recomputes the attribute's derived stats.
    /// </summary>
    public int PerkStrength
    {
        get { return _perkStrength; }
        set {
            if (value > 0) {
                _perkStrength = value;
                UpdateStrength();
            }
        }
    }

    public int PerkWillPower
    {
        get { return _perkWillpower; }
        set {
            if (value > 0) {
                _perkWillpower = value;
                UpdateWillPower();
            }
        }
    }

    public int PerkAgility
    {
        get { return _perkAgility; }
        set {
            if (value > 0) {
                _perkAgility = value;
                UpdateAgility();
            }
        }
    }

    public int PerkIntellect
    {
        get { return _perkIntellect; }
        set {
            if (value > 0) {
                _perkIntellect = value;
                UpdateIntellect();
            }
        }
    }

    public int BaseStrength
    {
        get { return _strength; }
    }

    /// <summary>
    /// The getter sums base, perk and potion parts, but the setter replaces only the base and
    /// ignores values at or below 0. Base 5, perk 2 and potion 1 read 8; assigning 8 then reads 11.
    /// WillPower, Agility and Intellect below work the same way.
    /// </summary>
    public int Strength {
        get { return _strength + _perkStrength + StrengthBoost; }
        set {
            if (value > 0) {
                _strength = value;
                UpdateStrength();
            }
        }
    }

    public int BaseWillPower
    {
        get { return _will; }
    }

    public int WillPower {
        get { return _will + _perkWillpower + WillpowerBoost; }
        set {
            if (value > 0) {
                _will = value;
                UpdateWillPower();
            }
        }
    }

    public int BaseAgility
    {
        get { return _agility; }
    }

    public int Agility {
        get { return _agility + _perkAgility + AgilityBoost; }
        set {
            if (value > 0) {
                _agility = value;
                UpdateAgility();
            }
        }
    }

    public int BaseIntellect
    {
        get { return _intellect; }
    }

    public int Intellect {
        get { return _intellect + _perkIntellect + IntellectBoost; }
        set {
            if (value > 0) {
                _intellect = value;
                UpdateIntellect();
            }
        }
    }

    /// <summary>
    /// Recomputes the potion part, then, when the total is positive, BaseHp (keeping the HP
    /// fraction), stamina (keeping its fraction) and coal capacity. Capacity 20 with coefficient
    /// 0.05 at strength 8 becomes 20 * 1.4 = 28. The throw and melee coefficients are updated even
    /// for a non-positive total.
    /// </summary>
    private void UpdateStrength()
    {
        StrengthBoost = 0;
        SpecialModifiersCharacterContext context = SpecialModifiersCharacter.Context;
        for(int i = 0; i < _consumedPotions.Count; ++i) {
            StrengthBoost += _consumedPotions[i].StrengthBoost;
        }

        int updatedStrength = _strength + _perkStrength + StrengthBoost;
        if (updatedStrength > 0) {
            float prevStaminaMod = 1f;
            float relativeHp = 1f;
            if (BaseHp > 0f) {
                // The HP fraction is read before _strengthBaseHp changes, so a stronger character
                // keeps, for example, 50% health rather than the same absolute HP.
                relativeHp = RelativeHp;
            }
            _strengthBaseHp = updatedStrength * context.hpCoefficient;
            OnSurviveSkillGrow(SurviveSkill.SkillLevel, ESkillKind.Survive);
            UpdateHp(relativeHp);

            if (BaseStamina > 0) {
                prevStaminaMod = Stamina / BaseStamina;
            }
            BaseStamina = updatedStrength * context.characterMaxStaminaCoefficient;
            Stamina = prevStaminaMod * BaseStamina;

            MaxCargoMass = _baseCargoMass * (1f + (updatedStrength * context.coalLoadingAttributeCoefficient));
        }

        int agilityBonus = updatedStrength - SpecialModifiersSkills.Context.baseAveragedStrength;
        ThrowDistanceAmplifier = agilityBonus * context.throwDistanceStrengthCoefficient;
        MeleeWeaponStrengthDamageCoef = 1 + agilityBonus * context.meleeWeaponStrengthDamageCoefficient;
    }

    /// <summary>
    /// Writes the field directly, so changes of BaseHp from attributes or skills raise no HP event
    /// and no death check.
    /// </summary>
    private void UpdateHp(float relative)
    {
        _hp = relative * BaseHp;
    }

    /// <summary>
    /// BaseMorale is willpower times the survive skill's morale coefficient. Morale keeps its
    /// fraction of the old maximum; with no old maximum it starts full.
    /// </summary>
    private void UpdateWillPower()
    {
        WillpowerBoost = 0;
        for(int i = 0; i < _consumedPotions.Count; ++i) {
            WillpowerBoost += _consumedPotions[i].WillpowerBoost;
        }

        int updatedWillPower = _will + _perkWillpower + WillpowerBoost;
        if (updatedWillPower > 0) {
            float prevMoraleMod = 1f;
            if (BaseMorale > 0) {
                prevMoraleMod = Morale / BaseMorale;
            }
            BaseMorale = SurviveSkill.MoraleCoefficient * updatedWillPower;
            Morale = BaseMorale * prevMoraleMod;
        }
    }

    /// <summary>
    /// Evasion from agility has no baseline, while range and reload coefficients are 1 plus the
    /// difference from baseAveragedAgility times their factor.
    /// </summary>
    private void UpdateAgility()
    {
        AgilityBoost = 0;
        SpecialModifiersCharacterContext context = SpecialModifiersCharacter.Context;
        for(int i = 0; i < _consumedPotions.Count; ++i) {
            AgilityBoost += _consumedPotions[i].AgilityBoost;
        }

        int updatedAgility = _agility + _perkAgility + AgilityBoost;
        _evasionByAgility = updatedAgility * context.evasionCoefficient;

        int agilityBonus = updatedAgility - SpecialModifiersSkills.Context.baseAveragedAgility;
        RangeWeaponAgilityEffectiveRangeCoef = 1 + agilityBonus * context.rangeWeaponAgilityEffectiveRangeCoefficient;
        WeaponReloadTimeCoefficient = 1 + agilityBonus * context.agilityWeaponReloadTimeCoefficient;
    }

    /// <summary>
    /// Potion intellect raises critical chance but not the skill-slot count.
    /// </summary>
    private void UpdateIntellect()
    {
        IntellectBoost = 0;
        SpecialModifiersCharacterContext context = SpecialModifiersCharacter.Context;
        for(int i = 0; i < _consumedPotions.Count; ++i) {
            IntellectBoost += _consumedPotions[i].IntellectBoost;
        }

        int updatedIntellet = _intellect + _perkIntellect + IntellectBoost;
        int intelletBonus = updatedIntellet - SpecialModifiersSkills.Context.baseAveragedIntellect;
        MaxSkillSlotsCount = SpecialModifiersSkills.Context.GetSkillSlotsByIntellect(_intellect + _perkIntellect);
        IntellectCriticalChanceAmplifier = intelletBonus * context.intellectCriticalChanceHitPerlevel;
    }

    private void UpdateEvasion()
    {
        EvasionBoost = 0f;
        for (int i = 0; i < _consumedPotions.Count; i++) {
            IConsumable potion = _consumedPotions[i];
            EvasionBoost += potion.EvasionBoost;
        }
    }

    /// <summary>
    /// Product of the reload factors of every active ability-restoring potion, 1 when there are
    /// none; UpdateSkills adds it to the perk cooldown coefficient.
    /// </summary>
    private void UpdateAbilityReloadBoost()
    {
        AbilityReloadBoost = 1f;
        for (int i = 0; i < _consumedPotions.Count; i++) {
            IConsumable potion = _consumedPotions[i];
            if ((potion.PotionType & EConsumableType.RestoreAbility) != 0)
                AbilityReloadBoost *= potion.AbilityReloadBoost;
        }
    }

    /// <summary>
    /// Product of all active resistance potions, or 0 when there are none. AcceptDamage removes
    /// damage times this value, so a single 0.3 potion removes 30%.
    /// </summary>
    private void UpdateResistanceBoost()
    {
        ResistanceBoost = 1f;
        bool resistanceFound = false;
        for (int i = 0; i < _consumedPotions.Count; i++) {
            IConsumable potion = _consumedPotions[i];
            if ((potion.PotionType & EConsumableType.BoostResistance) != 0) {
                ResistanceBoost *= potion.ResistanceBoost;
                resistanceFound = true;
            }
        }
        if (!resistanceFound) {
            ResistanceBoost = 0f;
        }
    }

    /// <summary>
    /// Sum over active potions; UpdateProperties heals this much per whole second that passes.
    /// </summary>
    private void UpdateRestoreHitPoints()
    {
        HPRestoreBoost = 0;
        for (int i = 0; i < _consumedPotions.Count; i++) {
            HPRestoreBoost += _consumedPotions[i].HPRestoreBoost;
        }
    }

    /// <summary>
    /// Below BaseMorale, morale grows by (grow speed + grow coefficient * WillPower) * MoraleBoost
    /// per second: 1 + 0.1 * 10 = 2. The lower clamp lifts morale below
    /// characterMoraleStandStillValue * BaseMorale up to that floor at once.
    /// </summary>
    public void UpdateMorale(float dt)
    {
        float oldMorale = Morale, maxMorale = BaseMorale;
        if (oldMorale < maxMorale)
        {
            float moraleGrowCoeff = (IsEnemy
                ? SurviveSkill.MoraleGrowCoefficientEnemy
                : SurviveSkill.MoraleGrowCoefficient)*WillPower;
            Morale = Mathf.Clamp(oldMorale + dt*(SurviveSkill.MoraleGrowSpeed + moraleGrowCoeff)*MoraleBoost,
                PerkModifiers.characterMoraleStandStillValue*maxMorale, maxMorale);
        }
    }

    private void UpdateRestoreMorale()
    {
        MoraleRestoreBoost = 0;
        for (int i = 0; i < _consumedPotions.Count; i++) {
            MoraleRestoreBoost += _consumedPotions[i].MoraleRestoreBoost;
        }
    }

    public float BaseHp {
        get { return _strengthBaseHp + _surviveSkillBaseHp; }
    }

    /// <summary>
    /// The setter clamps to 0 to BaseHp and notifies only on a real change. The death check uses
    /// the raw value, so assigning 0 again, or a negative value, still starts death handling if it
    /// has not begun.
    /// </summary>
    public float Hp
    {
        get { return _hp; }
        private set {
            if (MathHelper.AreFloatsNotEqual(_hp,value)) {
                _hp = Mathf.Clamp(value, 0, BaseHp);
                if (OnHpChanged != null) {
                    OnHpChanged(_hp, IsCriticalDamage);
                }
                Person p = Game.personPool.PersonById(UID);
                if (p != null) {
                    p.InvalidateTooltip();
                }
            }
            if (value <= 0 && !IsPreparingToDeath) {
                IsPreparingToDeath = true;
                CharacterManager.instance.KillCharacter(this);
                if (IsEnemy) {
                    SALManager.IncrementStat(EStat.KILL_X_ENEMIES, 1);
                }
            }
        }
    }

    /// <summary>
    /// Survive skill HP is the strength HP times (HitPointsModifier - 1), rounded up, and only at
    /// level 1 or higher: 80 at 1.25 adds 20. The HP fraction is kept across the change.
    /// </summary>
    private void OnSurviveSkillGrow(int skillLevel, ESkillKind skillKind)
    {
        float relativeHp = RelativeHp;
        _surviveSkillBaseHp = Mathf.CeilToInt(SurviveSkill.SkillLevel > 0 ? _strengthBaseHp * (SurviveSkill.HitPointsModifier - 1) : 0);
        UpdateHp(relativeHp);
    }

    /// <summary>
    /// The kit is refilled when the skill first reaches level 1 or whenever it grows at a station.
    /// The repair handler below follows the same rule.
    /// </summary>
    private void OnHealingSkillGrow(int skillLevel, ESkillKind skillKind)
    {
        if (skillLevel == 1 || Game.IsStation) {
            RechargeMedicalKit();
        }
    }

    private void OnRepairSkillGrow(int skillLevel, ESkillKind skillKind)
    {
        if (skillLevel == 1 || Game.IsStation) {
            RechargeRepairKit();
        }
    }

    public float SurviveSkillBaseHp {
        get { return _surviveSkillBaseHp; }
    }

    public float RelativeHp {
        get { return Mathf.Clamp01(Hp / BaseHp); }
    }

    public float Speed { get; private set; }

    /// <summary>
    /// The stored speeds are multiplied by the current movement boost each time they are read, so
    /// boosters change speed with no recompute step.
    /// </summary>
    public float MaxRunSpeed {
        get { return _maxRunSpeed * MovementBoost; }
        private set { _maxRunSpeed = value; }
    }

    public float MaxWalkSpeed {
        get { return _maxWalkSpeed * MovementBoost; }
        private set { _maxWalkSpeed = value; }
    }

    public float BaseStamina { get; private set; }

    public float Stamina
    {
        get { return _stamina; }
        set { _stamina = Mathf.Clamp(value, 0, BaseStamina); }
    }

    /// <summary>
    /// Sums agility evasion, perk evasion, potion evasion and the permanent amplifier, scales by
    /// the sitting coefficient when not standing, and clamps to 0 to 1: 0.2 + 0.05 + 0 + 0.05 = 0.3
    /// when standing.
    /// </summary>
    public float Evasion {
        get {
            float evasionCoefficient = _evasionByAgility + PerkModifiers.characterEvasionChanceAmplifier + EvasionBoost + EvasionAmplifier;
            return Mathf.Clamp01(evasionCoefficient * (IsStanding ? 1f : SpecialModifiersCharacter.Context.sitEvasionCoefficient));
        }
    }

    /// <summary>
    /// Clamped to BaseMorale, so BaseMorale must be set before any assignment; UpdateWillPower and
    /// InitWithContext keep that order.
    /// </summary>
    public float Morale
    {
        get { return _morale; }
        set { _morale = Mathf.Clamp(value, 0, BaseMorale); }
    }

    public void ResetMorale()
    {
        Morale = BaseMorale;
    }

    public void SetMorale(float morale)
    {
        Morale = Mathf.Clamp(morale, 0, BaseMorale);
    }

    public float RelativeMorale {
        get { return Morale / BaseMorale; }
    }

    /// <summary>
    /// Allies lose morale at a rate divided by willpower, so coefficient 50 and willpower 10 give
    /// 5; enemies use their own flat coefficient.
    /// </summary>
    public float MoraleDeclineRate {
        get {
            if (WillPower > 0)
            {
                return (IsEnemy
                    ? SurviveSkill.MoraleDeclineCoefficientEnemy
                    : SurviveSkill.MoraleDeclineCoefficient*(1.0f/(WillPower)));
            }
            return SurviveSkill.MoraleDeclineCoefficient;
        }
    }

    private float _evasionByAgility;
    private float _morale;

    /// <summary>
    /// Called when a timed potion is added or removed; each category flagged on it is recomputed
    /// from the current potion list.
    /// </summary>
    private void CheckEffects(IConsumable potion)
    {
        if ((potion.PotionType & EConsumableType.BoostStrength) != 0) {
            UpdateStrength();
        }

        if ((potion.PotionType & EConsumableType.BoostWillpower) != 0) {
            UpdateWillPower();
        }

        if ((potion.PotionType & EConsumableType.BoostAgility) != 0) {
            UpdateAgility();
        }

        if ((potion.PotionType & EConsumableType.BoostIntellect) != 0) {
            UpdateIntellect();
        }

        if ((potion.PotionType & EConsumableType.BoostEvasion) != 0) {
            UpdateEvasion();
        }

        if ((potion.PotionType & EConsumableType.BoostResistance) != 0) {
            UpdateResistanceBoost();
        }

        if ((potion.PotionType & EConsumableType.RestoreAbility) != 0) {
            UpdateAbilityReloadBoost();
        }

        if ((potion.PotionType & EConsumableType.RestoreHP) != 0) {
            UpdateRestoreHitPoints();
        }

        if ((potion.PotionType & EConsumableType.RestoreMorale) != 0) {
            UpdateRestoreMorale();
        }
    }

    /// <summary>
    /// Restore boosts tick once _prevTime reaches a second: the whole seconds are applied and the
    /// fraction is dropped, so 1.7 applies 1 and loses 0.7. Completed potions are removed before
    /// their effects are recomputed, so the recompute no longer counts them.
    /// </summary>
    private void UpdateProperties(float dt)
    {
        if (_prevTime >= 1f) {
            float hpIncreaseTimes = ((int)_prevTime) / 1f;
            if (HPRestoreBoost > 0 && Hp < BaseHp) {
                AcceptFix(HPRestoreBoost * hpIncreaseTimes);
            }
            if (MoraleRestoreBoost > 0 && Morale < BaseMorale) {
                Morale += MoraleRestoreBoost * hpIncreaseTimes;
            }

            _prevTime = 0f;
        }

        _prevTime += dt;
        for (int i = _consumedPotions.Count - 1; i >= 0; i--) {
            IConsumable potion = _consumedPotions[i];
            potion.Update(dt);
            if (potion.IsCompleted) {
                _consumedPotions.Remove(potion);
                CheckEffects(potion);
            }
        }
    }

    /// <summary>
    /// Three paths. Instant potions finish the ability cooldown, add HP or add morale. Permanent
    /// ones raise base attributes or the evasion amplifier. Timed ones replace older potions
    /// sharing any flag, except restore-HP and restore-morale ones, and are recomputed through
    /// CheckEffects.
    /// </summary>
    public void ConsumeInternal(IConsumable potion)
    {
        Debug.Log(Name + " consume " + potion.PotionType);
        if ((potion.PotionType & EConsumableType.InstantEffect) != 0) {
            if ((potion.PotionType & EConsumableType.RestoreAbility) != 0) {
                MainAbility.Update(MainAbility.AbilityReloadTime);
            }

            if ((potion.PotionType & EConsumableType.RestoreHP) != 0) {
                Hp += potion.HPRestoreBoost;
            }

            if ((potion.PotionType & EConsumableType.RestoreMorale) != 0) {
                Morale += potion.MoraleRestoreBoost;
            }
        }
        else if ((potion.PotionType & EConsumableType.PermanentEffect) != 0) {
            if ((potion.PotionType & EConsumableType.BoostStrength) != 0) {
                _strength += potion.StrengthBoost;
                UpdateStrength();
            }

            if ((potion.PotionType & EConsumableType.BoostWillpower) != 0) {
                _will += potion.WillpowerBoost;
                UpdateWillPower();
            }

            if ((potion.PotionType & EConsumableType.BoostAgility) != 0) {
                _agility += potion.AgilityBoost;
                UpdateAgility();
            }

            if ((potion.PotionType & EConsumableType.BoostIntellect) != 0) {
                _intellect += potion.IntellectBoost;
                UpdateIntellect();
            }

            if ((potion.PotionType & EConsumableType.BoostEvasion) != 0) {
                EvasionAmplifier += potion.EvasionBoost;
                UpdateEvasion();
            }
        }
        else {
            // Walking backwards lets entries be removed while looping.
            for (int i = _consumedPotions.Count - 1; i >= 0; i--) {
                IConsumable old = _consumedPotions[i];
                if (((old.PotionType & EConsumableType.RestoreHP) != 0) ||
                    ((old.PotionType & EConsumableType.RestoreMorale) != 0)) {
                    continue;
                }

                if ((old.PotionType & potion.PotionType) != 0) {
                    _consumedPotions.Remove(old);
                }
            }
            _consumedPotions.Add(potion);
            CheckEffects(potion);
        }

        CheckUsing(potion);
    }

    /// <summary>
    /// Picks one of the phrases configured for this item type at random and shows it through Say.
    /// </summary>
    private void CheckUsing(int itemTypeUID)
    {
        if (_usagePhrases != null && _usagePhrases.ContainsKey(itemTypeUID)) {
            UsagePhrase usagePhrase = _usagePhrases[itemTypeUID];
            if (usagePhrase != null && usagePhrase.phrases.Count > 0) {
                Say(usagePhrase.phrases[UnityEngine.Random.Range(0, usagePhrase.phrases.Count)], usagePhrase.timeToShow);
            }
        }
    }

    private void CheckUsing(IItemable item)
    {
        CheckUsing(item.BaseTypeID);
    }

    /// <summary>
    /// Keeps the first phrase per item id and skips ids -1 and 0.
    /// </summary>
    private void InitPhrases(List<UsagePhrase> phrases)
    {
        _usagePhrases = new Dictionary<int, UsagePhrase>();
        foreach (UsagePhrase phrase in phrases) {
            if (!_usagePhrases.ContainsKey(phrase.item.itemID) && (phrase.item.itemID != -1) && (phrase.item.itemID != 0)) {
                _usagePhrases.Add(phrase.item.itemID, phrase);
            }
        }
    }

    public void Say(string text, float ttl)
    {
        if (OnSay != null) {
            OnSay(text, ttl);
        }
    }

    public bool HaveNotConsumedPotions
    {
        get { return _preparedPotions.Count > 0 || _proceedingPotion != null; }
    }

    /// <summary>
    /// Takes the next queued potion when none is in progress. Dequeue throws on an empty queue, so
    /// callers check HaveNotConsumedPotions first. Time accumulates past PotionConsumeTime, then
    /// the potion applies and the surplus returns: 1.5 then 0.8 against 2 returns 0.3.
    /// </summary>
    public float ProceedConsuming(float dt)
    {
        if (_proceedingPotion == null) {
            _proceedingPotion = _preparedPotions.Dequeue();
            // The state is set to Consume and restored at once, so anything reacting to the
            // assignment sees Consume while the visible state stays the same.
            BaseState savedState = PrimaryState;
            PrimaryState = BaseState.Factory.Consume;
            PrimaryState = savedState;
        }

        if (_proceedingPotion != null) {
            _consumingTime += dt;
            float redundantTime = _consumingTime - PotionConsumeTime;
            if (redundantTime > 0) {
                ConsumeInternal(_proceedingPotion);
                _proceedingPotion = null;
                _consumingTime = 0;
                return redundantTime;
            }
            return 0f;
        }

        return dt;
    }

    /// <summary>
    /// In action mode the potion is queued once for ProceedConsuming; at a station it applies
    /// immediately; in any other mode nothing happens.
    /// </summary>
    public void Consume(IConsumable potion)
    {
        if (Game.IsAction) {
            if (!_preparedPotions.Contains(potion)) {
                _preparedPotions.Enqueue(potion);
            }
        } else if (Game.IsStation) {
            PrimaryState = BaseState.Factory.Consume;
            ConsumeInternal(potion);
        }
    }

    public int StrengthBoost { get; private set; }
    public int WillpowerBoost { get; private set; }
    public int AgilityBoost { get; private set; }
    public int IntellectBoost { get; private set; }
    public float EvasionBoost { get; private set; }
    public float ResistanceBoost { get; private set; }
    public float AbilityReloadBoost { get; private set; }
    public float HPRestoreBoost { get; private set; }
    public float MoraleRestoreBoost { get; private set; }

    /// <summary>
    /// Pushes the flag to the skills enumerated at the moment of assignment.
    /// </summary>
    public bool CanGainExperience {
        get { return _canGainExperience; }
        set {
            foreach (ICommonSkill skill in _enumeratedSkills) {
                skill.CanGainExperience = value;
            }
            _canGainExperience = value;
        }
    }

    public int GainLevel {
        get { return _gainLevel; }
    }

    /// <summary>
    /// Zero counts as unset, so the first read draws a seed and keeps it until AddPerk or saved
    /// data replaces it.
    /// </summary>
    public int PerkSeed {
        get {
            if (_perkSeed == 0) {
                _perkSeed = Game.random.Range(0, 65535);
            }
            return _perkSeed;
        }
    }

    public float NextLevelExperience { get; private set; }

    /// <summary>
    /// The getter clamps to NextLevelExperience while the field keeps the raw total, so
    /// GainExperience's level loop can climb several levels from one large gain.
    /// </summary>
    public float Exp
    {
        get { return Mathf.Clamp(_exp, 0f, NextLevelExperience); }
        private set { _exp = value; }
    }

    public int Level
    {
        get { return _level; }
        private set { _level = value; }
    }

    public Action<int> OnGainExperience { get; set; }
    private ExperienceHolder ExperienceHolder { get; set; }

    public RevolverSkill RevolverSkill { get; private set; }

    public RifleSkill RifleSkill { get; private set; }

    public TurretSkill TurretSkill { get; private set; }

    public TntSkill TntSkill { get; private set; }

    public MeleeSkill MeleeSkill { get; private set; }
    public BowSkill BowSkill { get; private set; }

    public HealSkill HealSkill { get; private set; }

    public FixSkill FixSkill { get; private set; }

    public ExtinguishSkill ExtinguishSkill { get; private set; }

    public SurviveSkill SurviveSkill { get; private set; }

    public DrivingSkill DrivingSkill { get; private set; }

    public LeadSkill LeadSkill { get; private set; }

    public TradeSkill TradeSkill { get; private set; }

    /// <summary>
    /// Maps a kind to _enumeratedSkills[kind - 1], so ESkillKind's numbering must follow
    /// EnumerateSkills' order. Value 0, or an empty skill list, leaves PrimarySkill unchanged.
    /// AbilitySkillKind below uses the same mapping.
    /// </summary>
    public ESkillKind PrimarySkillKind {
        get { return _primarySkillKind; }
        private set {
            _primarySkillKind = value;
            int id = (int)value;
            if (_enumeratedSkills != null && _enumeratedSkills.Count > 0 && id != 0) {
                PrimarySkill = _enumeratedSkills[(int)value - 1];
            }
        }
    }


    public void SetPrimarySkillKindUnitTest(ESkillKind kind)
    {
        PrimarySkillKind = kind;
    }

    public ICommonSkill PrimarySkill { get; private set; }

    public ESkillKind AbilitySkillKind {
        get { return _abilitySkillKind; }
        set {
            _abilitySkillKind = value;
            int id = (int)value;
            if (_enumeratedSkills != null && _enumeratedSkills.Count > 0 && id != 0) {
                MainAbilitySkillHolder = _enumeratedSkills[(int)value - 1];
                MainAbility = MainAbilitySkillHolder.Ability;
            }
        }
    }

    public ICommonSkill MainAbilitySkillHolder { get; private set; }
    public IAbility MainAbility { get; private set; }
    public float PrimatySkillGrowCoefficient { get; private set; }

    public int MaxCharacterLevel { get; private set; }

    /// <summary>
    /// Skills at level 0 get no experience. Below max level the amount is also collected per skill
    /// group for attribute points, and crew members add player score. Each level crossed raises
    /// Level, sets the next limit, hands out one level's attribute points and notifies the pool.
    /// </summary>
    public void GainExperience(float value, ESkillKind skillKind, bool includeModifier = true)
    {
        if (CanGainExperience && value > 0) {
            if (skillKind != ESkillKind.None) {
                ICommonSkill skill = GetSkill(skillKind);
                if (skill != null) {
                    if (skill.SkillLevel > 0) {
                        skill.GainExperience(value, includeModifier);
                    }
                    if (Level < MaxCharacterLevel) {
                        _accumulatedExperience[(int)skill.SkillGroup] += value;
                    }
                }
            }
            if (IsCrewMember) {
                Game.player.AddScore(value * SpecialModifiers.Context.playerScoreFromExp);
            }

            Exp += value;
            // Stops at MaxCharacterLevel - 1, so the loop itself never raises Level to
            // MaxCharacterLevel.
            while (Level < MaxCharacterLevel - 1 && Exp >= NextLevelExperience) {
                Level++;
                SetNextLevelExperienceLimit();
                DistributeSWAIPoints(1);

                if (Game.personPool != null) {
                    Game.personPool.OnLevelUp(this);
                }
            }
        }
    }

    public void GainFreeExperience(float value)
    {
        GainExperience(value, ESkillKind.None);
    }

    /// <summary>
    /// Reads the table entry for the next level, or for the current one near the cap: with max 10,
    /// level 9 reads levelsTable[9].
    /// </summary>
    private void SetNextLevelExperienceLimit()
    {
        if (_level < (MaxCharacterLevel - 1)) {
            NextLevelExperience = SpecialModifiersSkills.Context.levelsTable[_level + 1];
        } else {
            NextLevelExperience = SpecialModifiersSkills.Context.levelsTable[_level];
        }

    }

    /// <summary>
    /// Grows a generated character to targetLevel. Strength is raised to at least the target, and a
    /// primary skill is chosen if none exists. Each round fills skill slots allowed by intellect,
    /// gives one skill 50 to 100 experience and may grant a perk.
    /// </summary>
    public void Develop(int targetLevel, bool attackingBot = false)
    {
        if (Strength < targetLevel) {
            Strength = targetLevel;
        }

        SetNextLevelExperienceLimit();
        if (PrimarySkillKind == ESkillKind.None) {
            string ctx = ContextUri.ToLower();
            if (ctx.Contains("hunter")) {
                PrimarySkillKind = ESkillKind.Rifle;
            } else {
                PrimarySkillKind = (ESkillKind)Game.random.Range(0, Enum.GetValues(typeof(ESkillKind)).Length);
            }
        }

        int generatedPerks = 0;
        List<ICommonSkill> activeSkills = new List<ICommonSkill>();
        int tries = 0;
        while (Level < targetLevel) {
            int allowedSkills = SpecialModifiersSkills.Context.GetSkillSlotsByIntellect(Intellect);
            activeSkills.Clear();
            for (int i = 0, count = GetSkillsCount(); i < count; i++) {
                ICommonSkill skillInfo = GetSkill(i);
                if (skillInfo.SkillLevel > 0) {
                    activeSkills.Add(skillInfo);
                }
            }
            // This round's experience budget; it goes to a random active skill up to that skill's
            // next level, or as free experience when the skill has no room left.
            float leftOver = Game.random.Range(50f, 100f);

            while (activeSkills.Count < allowedSkills) {
                ICommonSkill activeSkill;

                if (attackingBot) {
                    int skillId = Game.random.Range(0, botSkills.Length);
                    activeSkill = GetSkill(botSkills[skillId]);
                } else {
                    int skillId = Game.random.Range(0, GetSkillsCount());
                    activeSkill = GetSkill(skillId);
                    // Non-bot characters never pick Lead or Tnt as starting skills; bots choose
                    // only from botSkills.
                    if (activeSkill.SkillKind == ESkillKind.Lead || activeSkill.SkillKind == ESkillKind.Tnt) {
                        continue;
                    }
                }

                if (activeSkills.Contains(activeSkill)) {
                    continue;
                }

                int skillExp = SpecialModifiersSkills.Context.GetSkillExperienceBySkillLevel(1);
                // One point above the level-1 threshold unlocks the skill at level 1.
                activeSkill.GainExperience(skillExp + 1);
                activeSkills.Add(activeSkill);
            }

            //use redundant experience
            int activeSkillIndex = Game.random.Range(0, activeSkills.Count);
            float availableSpace = Mathf.Min(activeSkills[activeSkillIndex].NextLevelExperience - activeSkills[activeSkillIndex].AccumulatedExperience, leftOver);
            if (availableSpace > 0) {
                GainExperience(availableSpace, activeSkills[activeSkillIndex].SkillKind);
            } else {
                GainExperience(leftOver, ESkillKind.None);
            }

            //perks development
            int gained = Level - GainLevel;

            // A perk is offered once enough levels have passed since GainLevel; AddPerk then moves
            // GainLevel forward.
            if (gained >= SpecialModifiersSkills.Context.perkDistributionFrequenzy) {
                tries = 0;
                IPerk[] perks = GeneratePerkDistribution();
                if (perks.Length > 0) {
                    int perkId = Game.random.Range(0, perks.Length);
                    IPerk perk = perks[perkId];
                    // A skill-grow perk is kept only when the roll is at or below
                    // mercNewSkillFromPerk; otherwise the next offered perk, wrapping to the
                    // first, is taken instead and not counted.
                    if (perk.PerkType == EPerkType.SkillGrowPerk && Game.random.Range(0f, 1f) > SpecialModifiersSkills.Context.mercNewSkillFromPerk) {
                        perkId++;
                        if (perkId == perks.Length) {
                            perkId = 0;
                        }
                        perk = perks[perkId];
                    } else {
                        generatedPerks++;
                    }
                    AddPerk(perk);
                } else {
                    // An empty offer skips this window by moving _gainLevel forward directly.
                    tries++;
                    _gainLevel += SpecialModifiersSkills.Context.perkDistributionFrequenzy;
                }
            }
        }
        if (_drawDebug) {
            Debug.Log("Merc " + Name + " developed to level " + targetLevel + ", skillGrows = " + generatedPerks + " iterations: " + tries);
        }
    }

    /// <summary>
    /// Turns experience collected per skill group into attribute points. Each group's share is its
    /// experience divided by the experience span of the levels gained, plus the fraction carried
    /// over; the whole part becomes points and the fraction is kept.
    /// </summary>
    private void DistributeSWAIPoints(int levelsCount)
    {
        if (levelsCount <= 0) return;
        int multiplyer = SpecialModifiersSkills.Context.GetExperienceByCharacterLevel(Level) - SpecialModifiersSkills.Context.GetExperienceByCharacterLevel(Level - levelsCount);

        int[] wipAccumulatedExperience = new int[_accumulatedExperience.Length];
        int apValue = 0;
        for (int i = 0; i < _accumulatedExperience.Length; i++) {

            // Span 100 and collected [150, 80, 0, 30] give [1.5, 0.8, 0, 0.3]: one point for index
            // 0 (intellect) and fractions 0.5, 0.8, 0 and 0.3 carried to the next level.
            float value = _prevAccumulatedExperience[i] + _accumulatedExperience[i] / multiplyer;
            wipAccumulatedExperience[i] = (int)value;
            apValue += wipAccumulatedExperience[i];
            float remainder = value - wipAccumulatedExperience[i];

            _prevAccumulatedExperience[i] = remainder;
            _accumulatedExperience[i] = 0;
        }
        // At most onNewLevelPropertiesCount points per level. They are handed out round-robin, one
        // per group per pass, so the loop ends once the capped total is spent.
        apValue = Mathf.Clamp(apValue, 0, SpecialModifiersSkills.Context.onNewLevelPropertiesCount * levelsCount);
        int counter = 0;
        while (apValue > 0) {
            if (wipAccumulatedExperience[counter] > 0) {
                switch (counter) {
                    case 0:
                        _intellect++;
                        UpdateIntellect();
                        break;
                    case 1:
                        _strength++;
                        UpdateStrength();
                        break;
                    case 2:
                        _agility++;
                        UpdateAgility();
                        break;
                    case 3:
                        _will++;
                        UpdateWillPower();
                        break;
                }
                apValue--;
                wipAccumulatedExperience[counter]--;
            }

            counter++;
            if (counter >= _accumulatedExperience.Length) {
                counter = 0;
            }
        }
    }

    private readonly float[] _prevAccumulatedExperience;
    private readonly float[] _accumulatedExperience;

    /// <summary>
    /// Returns the live array, not a copy, so changes by the caller alter this character's state;
    /// the previous-remainder getter below does the same.
    /// </summary>
    public float[] GetAccumulatedExperience()
    {
        return _accumulatedExperience;
    }

    public float[] GetPrevAccumulatedExperience()
    {
        return _prevAccumulatedExperience;
    }

    /// <summary>
    /// This order defines skill indices: kind k maps to index k - 1 for the primary skill, the
    /// ability, PerkGrowSkill and SkillGrowSpeedModifiers.
    /// </summary>
    private void EnumerateSkills()
    {
        _enumeratedSkills.Clear();
        _enumeratedSkills.Add(RevolverSkill);
        _enumeratedSkills.Add(RifleSkill);
        _enumeratedSkills.Add(MeleeSkill);
        _enumeratedSkills.Add(TntSkill);
        _enumeratedSkills.Add(TurretSkill);
        _enumeratedSkills.Add(FixSkill);
        _enumeratedSkills.Add(ExtinguishSkill);
        _enumeratedSkills.Add(HealSkill);
        _enumeratedSkills.Add(SurviveSkill);
        _enumeratedSkills.Add(DrivingSkill);
        _enumeratedSkills.Add(BowSkill);
        _enumeratedSkills.Add(LeadSkill);
        _enumeratedSkills.Add(TradeSkill);
    }

    public ESkillKind GetHighestSkillKind()
    {
        // The skill with the highest level; on a tie the first one, with none above 0 the primary.
        ESkillKind kind = PrimarySkillKind;
        int level = 0;
        for (int i = 0; i < _enumeratedSkills.Count; i++) {
            if (_enumeratedSkills[i].SkillLevel > level) {
                level = _enumeratedSkills[i].SkillLevel;
                kind = _enumeratedSkills[i].SkillKind;
            }
        }
        return kind;
    }

    public int GetSkillsCount()
    {
        return _enumeratedSkills.Count;
    }

    public int GetActiveSkillsCount()
    {
        int count = 0;
        for (int i = 0; i < _enumeratedSkills.Count; i++) {
            if (_enumeratedSkills[i].SkillLevel > 0) {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Active skills are sorted by unlock stamp, earliest first, so they are listed in unlock
    /// order.
    /// </summary>
    public List<ICommonSkill> GetActiveSkills()
    {
        List<ICommonSkill> skillList = new List<ICommonSkill>();
        for (int i = 0; i < _enumeratedSkills.Count; i++) {
            if (_enumeratedSkills[i].SkillLevel > 0) {
                skillList.Add(_enumeratedSkills[i]);
            }
        }
        skillList.Sort(SkillUnlockStampComparator);

        return skillList;
    }

    static int SkillUnlockStampComparator(ICommonSkill lhs, ICommonSkill rhs) {
        if (lhs.UnlockStamp == rhs.UnlockStamp) {
            return 0;
        } else {
            return lhs.UnlockStamp < rhs.UnlockStamp ? -1 : 1;
        }
    }

    public ICommonSkill GetSkill(int idx)
    {
        return _enumeratedSkills[idx];
    }

    /// <summary>
    /// Linear search by kind; returns null when the kind is not enumerated, which GainExperience
    /// checks.
    /// </summary>
    public ICommonSkill GetSkill(ESkillKind kind)
    {
        for (int i = 0; i < _enumeratedSkills.Count; i++) {
            if (_enumeratedSkills[i].SkillKind == kind) {
                return _enumeratedSkills[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Maps a weapon type to the skill that scales it; unknown types return null.
    /// </summary>
    public IWeaponSkill GetWeaponSkill(EWeaponType weaponType)
    {
        switch (weaponType) {
            case EWeaponType.Revolver:
                return RevolverSkill;
            case EWeaponType.Fists:
            case EWeaponType.Knife:
            case EWeaponType.Axe:
            case EWeaponType.Cudgel:
                return MeleeSkill;
            case EWeaponType.Rifle:
            case EWeaponType.Shotgun:
                return RifleSkill;
            case EWeaponType.TNT:
                return TntSkill;
            case EWeaponType.CannonTurret:
            case EWeaponType.GatlingTurret:
            case EWeaponType.HowitzerTurret:
                return TurretSkill;
            case EWeaponType.Bow:
                return BowSkill;
        }
        return null;
    }

    /// <summary>
    /// Skill objects are reused across calls, reset from the stored skill context and given this
    /// character's modifiers. ClearSkills runs first and nulls every OnSkillLevelChanged, so the
    /// handlers added here do not stack when this runs twice (InitWithContext, then
    /// ApplyModifiers).
    /// </summary>
    private void InitSkills(CharacterSkillContext context)
    {
        ClearSkills();

        // Set before SetNextLevelExperienceLimit, which compares the level against it.
        MaxCharacterLevel = SpecialModifiersSkills.Context.maxCharacterLevel;
        SetNextLevelExperienceLimit();

        RevolverSkill = RevolverSkill ?? new RevolverSkill();
        RevolverSkillContext revolverSkillContext = RevolverSkill.GetSkillContextFromStorage();
        RevolverSkill.InitWithContext(revolverSkillContext);
        RevolverSkill.ApplyModifiers(context.revolverSkillContext);

        RifleSkill = RifleSkill ?? new RifleSkill();
        RifleSkillContext rifleSkillContext = RifleSkill.GetSkillContextFromStorage();
        RifleSkill.InitWithContext(rifleSkillContext);
        RifleSkill.ApplyModifiers(context.rifleSkillContext);

        TurretSkill = TurretSkill ?? new TurretSkill();
        TurretSkillContext turretSkillContext = TurretSkill.GetSkillContextFromStorage();
        TurretSkill.InitWithContext(turretSkillContext);
        TurretSkill.ApplyModifiers(context.turretSkillContext);

        TntSkill = TntSkill ?? new TntSkill();
        TntSkillContext tntSkillContext = TntSkill.GetSkillContextFromStorage();
        TntSkill.InitWithContext(tntSkillContext);
        TntSkill.ApplyModifiers(context.tntSkillContext);

        MeleeSkill = MeleeSkill ?? new MeleeSkill();
        MeleeSkillContext meleeSkillContext = MeleeSkill.GetSkillContextFromStorage();
        MeleeSkill.InitWithContext(meleeSkillContext);
        MeleeSkill.ApplyModifiers(context.meleeSkillContext);
        
        BowSkill = BowSkill ?? new BowSkill();
        BowSkillContext bowSkillContext = BowSkill.GetSkillContextFromStorage();
        BowSkill.InitWithContext(bowSkillContext);
        BowSkill.ApplyModifiers(context.bowSkillContext);

        FixSkill = FixSkill ?? new FixSkill();
        FixSkillContext fixSkillContext = FixSkill.GetSkillContextFromStorage();
        FixSkill.InitWithContext(fixSkillContext);
        FixSkill.ApplyModifiers(context.fixSkillContext);
        FixSkill.OnSkillLevelChanged += OnRepairSkillGrow;

        ExtinguishSkill = ExtinguishSkill ?? new ExtinguishSkill();
        ExtinguishSkillContext extinguishSkillContext = ExtinguishSkill.GetSkillContextFromStorage();
        ExtinguishSkill.InitWithContext(extinguishSkillContext);
        ExtinguishSkill.ApplyModifiers(context.extinguishSkillContext);

        HealSkill = HealSkill ?? new HealSkill();
        HealSkillContext healSkillContext = HealSkill.GetSkillContextFromStorage();
        HealSkill.InitWithContext(healSkillContext);
        HealSkill.ApplyModifiers(context.healSkillContext);
        HealSkill.OnSkillLevelChanged += OnHealingSkillGrow;

        SurviveSkill = SurviveSkill ?? new SurviveSkill();
        SurviveSkillContext surviveSkillContext = SurviveSkill.GetSkillContextFromStorage();
        SurviveSkill.InitWithContext(surviveSkillContext);
        SurviveSkill.ApplyModifiers(context.surviveSkillContext);
        SurviveSkill.OnSkillLevelChanged += OnSurviveSkillGrow;

        DrivingSkill = DrivingSkill ?? new DrivingSkill();
        DrivingSkillContext drivingSkillContext = DrivingSkill.GetSkillContextFromStorage();
        DrivingSkill.InitWithContext(drivingSkillContext);
        DrivingSkill.ApplyModifiers(context.drivingSkillContext);

        LeadSkill = LeadSkill ?? new LeadSkill();
        LeadSkillContext leadSkillContext = LeadSkill.GetSkillContextFromStorage();
        LeadSkill.InitWithContext(leadSkillContext);
        LeadSkill.ApplyModifiers(context.leadSkillContext);

        TradeSkill = TradeSkill ?? new TradeSkill();
        TradeSkillContext tradeSkillContext = TradeSkill.GetSkillContextFromStorage();
        TradeSkill.InitWithContext(tradeSkillContext);
        TradeSkill.ApplyModifiers(context.tradeSkillContext);

        EnumerateSkills();

        // Rebuilt on every call, which resets grow-speed perk effects; ApplyModifiers re-applies
        // them through InitPerks afterwards.
        SkillGrowSpeedModifiers = new CharacterSkillGrowSpeedModifier[_enumeratedSkills.Count];
        for (int i = 0; i < _enumeratedSkills.Count; ++i) {
            SkillGrowSpeedModifiers[i] = new CharacterSkillGrowSpeedModifier((ESkillKind)(i + 1));
        }
    }

    /// <summary>
    /// The ability cooldown modifier is the perk cooldown coefficient plus the potion reload boost,
    /// refreshed every frame before the cooldown advances.
    /// </summary>
    public void UpdateSkills(float dt)
    {
        if (MainAbility != null) {
            MainAbility.ReloadModifier = PerkModifiers.AbilityCoolDownCoef + AbilityReloadBoost;
            MainAbility.Update(dt);
        }
    }

    /// <summary>
    /// Each skill's grow speed is its perk amplifier, also multiplied by the primary grow
    /// coefficient for the primary skill: 1.1 * 1.5 = 1.65.
    /// </summary>
    private void SetSkillsGrowSpeed()
    {
        for (int i = 0, count = _enumeratedSkills.Count; i < count; i++) {
            ICommonSkill skill = _enumeratedSkills[i];
            float skillGrowSpeedCoefficient = SkillGrowSpeedModifiers[i].speedGrowAmplifier;
            if (skill.SkillKind == PrimarySkillKind) {
                skillGrowSpeedCoefficient *= PrimatySkillGrowCoefficient;
            }

            skill.GrowSpeedCoefficient = skillGrowSpeedCoefficient;
        }
    }

    public void ClearSkills()
    {
        for (int i = 0; i < _enumeratedSkills.Count; i++) {
            ICommonSkill skill = _enumeratedSkills[i];
            if (skill != null) {
                skill.OnSkillLevelChanged = null;
            }
        }
        _enumeratedSkills.Clear();
    }
    
    /// <summary>
    /// Gives exactly the experience missing to the next skill level, without modifiers: next
    /// threshold 300 with 220 collected grants 80.
    /// </summary>
    public void PerkGrowSkill(ESkillKind skillKind)
    {
        if (_enumeratedSkills != null && skillKind != ESkillKind.None) {
            ICommonSkill skill = _enumeratedSkills[(int)skillKind - 1];
            int nextLevelExp = SpecialModifiersSkills.Context.GetSkillExperienceBySkillLevel(skill.SkillLevel + 1);
            float gainedExp = nextLevelExp - skill.AccumulatedExperience;
            skill.GainExperience(gainedExp, false);
        }
    }

    /// <summary>
    /// Each read advances the store to the current timeline date before returning it.
    /// </summary>
    public Store Store {
        get {
            if (_store != null) {
                _store.UpdateStore(Game.timeLine.Date);
            }
            return _store;
        }
    }

    public bool IsStoreEnabled {
        get { return _store != null && _store.IsActive; }
    }

    /// <summary>
    /// A store is created only for active store data, sharing this character's inventory.
    /// </summary>
    public void InitStore(StoreData storeData, Person.ERace race)
    {
        if (storeData != null && storeData.IsActive) {
            _store = new Store(storeData, Inventory, race);
        }
    }

    /// <summary>
    /// Outside tests, team membership is the UID's presence in the person pool's team set, and the
    /// setter adds or removes it there; tests use the local field.
    /// </summary>
    public bool IsOwnedByPlayer {
        get { return Game.IsUnitTestRunning
                    ? _isOwnedByPlayer
                    : Game.personPool.data.team.Contains(UID); }
        set {
            if (Game.IsUnitTestRunning) {
                _isOwnedByPlayer = value;
            }
            else if (value) {
                Game.personPool.data.team.Add(UID);
            }
            else {
                Game.personPool.data.team.Remove(UID);
            }
        }
    }

    /// <summary>
    /// Explicit interface members that forward Id, ParentId and PrimaryState from the base model.
    /// </summary>
    int IAttachable.Id { get { return Id; } }
    BaseState IAttachable.PrimaryState { get { return PrimaryState; } }

    int IAttackable.Id { get { return Id; } }
    int IAttackable.ParentId { get { return ParentId; } }

    /// <summary>
    /// Shared by every boost property; MoraleBoost sorts it in place, and Update removes expired
    /// entries walking backwards.
    /// </summary>
    private readonly List<IBooster> _boosters = new List<IBooster>();

    private readonly Weapon[] _weapons = new Weapon[2];

    private int _tacticalPointId = InvalidTarget;
    private int _lastTacticalPointId = InvalidTarget;
    /// <summary>
    /// Grows only through the TacticalPointId setter and is cleared by ResetVistedTactcialPoints.
    /// </summary>
    private readonly List<int> _visitedTacticalPoints = new List<int>();
    private readonly List<IConsumable> _consumedPotions = new List<IConsumable>();
    /// <summary>
    /// Potions waiting for ProceedConsuming in action mode; Consume keeps each potion in it at most
    /// once.
    /// </summary>
    private readonly Queue<IConsumable> _preparedPotions = new Queue<IConsumable>();

    private readonly List<ICommonSkill> _enumeratedSkills = new List<ICommonSkill>();

    private Store _store;
    private bool _isOwnedByPlayer;

    public string description;
    public List<ValuePair> attributePerkList;
    public List<ValuePair> skillsPerkList;
    public List<ValuePair> specialCharacterPerkList;
    public List<ValuePair> specialWeaponPerkList;
    public List<ValuePair> skillGrowSpeedPerkList;

    private bool _canAccelerate;
    private bool _accelerationState;
    private Vector3 _startMovingPosition;
    private Vector3 _target;
    private ECharacterBehavior _behavior;
    private ETacticalPointSlotPose _pose;
    private int _slotId;
    private int _lastSlotId;
    private bool _enableTrainEntering;
    private EPreconditionKind[] _preconditionsChain;
    private CharacterMoraleValues[] _characterMoraleValues;
    private bool _trainEnteringStarted;
    private bool _exitPointVisited;
    private TextAsset _dialogData;
    private IAttackable _lastNearestTarget;
    private bool _isEnemy;
    private float _baseCargoMass;
    private float _medicalKitHp;
    private float _repairKitHp;
    private bool _ispredicted;
    private Vector3 _predictionTargetLastPosition;
    private Dictionary<int, UsagePhrase> _usagePhrases;
    private float _hp;
    private float _strengthBaseHp;
    private float _surviveSkillBaseHp;
    private float _stamina;
    private float _maxRunSpeed;
    private float _maxWalkSpeed;
    private int _strength;
    private int _agility;
    private int _will;
    private int _intellect;
    private int _perkStrength;
    private int _perkAgility;
    private int _perkWillpower;
    private int _perkIntellect;
    private IConsumable _proceedingPotion;
    private float _consumingTime;
    private float _prevTime;
    private bool _canGainExperience;
    private float _exp;
    private int _level;
    private int _gainLevel;
    private int _perkSeed;
    private ESkillKind _primarySkillKind;
    private ESkillKind _abilitySkillKind;
}
