/*
 * Models one railway carriage: its cell grid, engine, tender, heal zone, turret and device slots,
 * upgrades, damage, fire and fix points. Creation runs InitWithContext, which builds the parts
 * from a CarriageContext, and then ApplyModifiers, which lays saved HP, UID, turrets, device, fix
 * points and breakage over them; that order is required because ApplyModifiers writes into the
 * slots and grid made during init. The Position and Direction setters push each move and turn into
 * the character, fire and fix managers (keyed by Id), the grid and the sub-parts, so everything
 * aboard stays aligned. Losing HP spawns fix points, and reaching zero kills or relocates
 * occupants and detaches the carriage. Every cell-neighbourhood query goes through CellArea's
 * shared static buffer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class Carriage : Item<CarriageContext, Carriage>, IDamageableStructure, IFixable, IAttackable, IFlammableProvider, ICoursable, IDirectionProvider, IMovable, IPositionProvider, IRailroadMovable
{
	/// <summary>
	/// Gates the debug log written when ApplyModifiers assigns a fresh UID.
	/// </summary>
	private const bool _drawDebug = false;

	/// <summary>
	/// Single buffer reused by every CellArea call on every carriage. A returned list is
	/// overwritten by the next call, so a caller must finish iterating, or copy it as
	/// UpdateFixPointState does, before anything else calls CellArea.
	/// </summary>
	private static readonly List<Cell> CellAreaListBuffer = new List<Cell>();
	/// <summary>
	/// Its y value is passed to the Grid as the vertical offset, and the whole vector is returned
	/// as AttackOffset.
	/// </summary>
	public static readonly Vector3 defaultGridOffset = new Vector3(0f, -0.5f, 0f);

	/// <summary>
	/// Filled by CreateGrid with the cells flagged as window points; stays null when the context
	/// has no cells.
	/// </summary>
	private Cell[] _windowPoints;

	/// <summary>
	/// Speed from the previous Update, used to derive Deceleration while the handle brake is on.
	/// </summary>
	private float _prevSpeed;
	/// <summary>
	/// Last direction whose rotation was pushed to the managers and parts; the Direction setter
	/// skips that work when the new value matches it.
	/// </summary>
	private Vector3 _previousDirection = DefaultConstants.RailroadDirection;
	private readonly Vector3 _defaultDirection = DefaultConstants.RailroadDirection;
	/// <summary>
	/// Signed yaw in degrees of the current direction relative to _defaultDirection. The Direction
	/// setter uses it to find the incremental turn, and IsInside and Intersects use it to rotate
	/// world points into the carriage's local frame.
	/// </summary>
	private float _correctionAngle;

	private IRailroadMovable _movableHead;
	private RailroadMovementData _data = new RailroadMovementData(0, Vector3.zero);

	private EPassengerCarriageClass _basePassengerCarriageClass;

	/// <summary>
	/// Cache flag for Mass; cleared by InvalidateMass, which the armor upgrade calls through its
	/// OnUpdateValues event.
	/// </summary>
	private bool _totalMassIsValid;
	private float _totalMass;

	/// <summary>
	/// Backing value for Hp. ApplyModifiers writes it directly, which skips the setter's callback
	/// and death handling.
	/// </summary>
	private float _hp;

	private int _maxCargoVolumeBase;

	private float _baseArmor;
	private float _baseDurability;
	private float _baseFlammability;

	#region Fields

	public int yearStartUsing;
	public int yearFinishUsing;

	public string creatorName;
	public Sprite historyImage;
	public string historicalDescription;
	[NonLocalizable]
	public string wikiUri;

	public Bounds boundingBox;
	public bool preloaded;

	private bool _isConnectedToTrain;
	private bool _isOwnedByPlayer;
	/// <summary>
	/// Cached text for StationToolTip, rebuilt only when _isToolTipDirty is set.
	/// </summary>
	private string _stationTooltip;
	private bool _isToolTipDirty;

	#region Upgrade

	public CarriageArmorUpgrade armorUpgrade;
	public CarriageDurabilityUpgrade durabilityUpgrade;
	public CarriageFireProtectionUpgrade fireProtection;
	public CarriageCargoUpgrade cargoUpgrade;
	public CarriageSmuggleUpgrade smuggleUpgrade;
	public PassengerCarriageClassUpgrade passengerCarriageClassUpgrade;
	public CarriageHospitalUpgrade hospitalUpgrade;
	public CarriageHospitalMedKitUpgrade hospitalMedKitUpgrade;
	public EnginePowerUpgrade enginePowerUpgrade;
	public TenderUpgrade tenderUpgrade;
	public EngineConsumptionUpgrade engineConsumptionUpgrade;
	public EngineBoosterUpgrade engineBoosterUpgrade;

	/// <summary>
	/// Upgrades created by InitUpgrades, in creation order; only those enabled by the context mask
	/// and backed by the parts they need appear here.
	/// </summary>
	public List<ICarriageUpgrade> enumeratedUpgrades;
	#endregion Upgrade

	#endregion Fields

	#region IFixable
	/// <summary>
	/// Frees the cell under the fix point's position; does nothing when that position maps to no
	/// cell.
	/// </summary>
	public void DisposeFixPoint(FixPoint fixPoint)
	{
		Cell cell = GetCellForPos(fixPoint.Position);

		if (cell != null)
		{
			cell.Release(fixPoint);
		}
	}
	#endregion IFixable

	/// <summary>
	/// Left empty; the Factory calls InitWithContextMain on the new instance.
	/// </summary>
	public Carriage()
	{
	}

	//#################################
	//IDamageable
	public float RelativeHp
	{
		get
		{
			// For example, Hp 30 with BaseHp 120 gives 0.25.
			return Hp / BaseHp;
		}
	}

	public float BaseHp
	{
		get;
		protected set;
	}

	public float BaseArmor
	{
		get { return _baseArmor; }
	}

	public float Armor
	{
		// The armor upgrade adds to the base value, while the durability and fire-protection
		// upgrades replace theirs outright.
		get { return _baseArmor + (armorUpgrade != null ? armorUpgrade.ArmorBonus : 0f); }
	}

	public float Durability
	{
		get { return durabilityUpgrade != null ? durabilityUpgrade.Durability : _baseDurability; }
	}

	public float Flammability
	{
		get { return fireProtection != null ? fireProtection.Flammability : _baseFlammability; }
	}

	/// <summary>
	/// False only for a carriage that has a tender but no engine (set in InitWithContext);
	/// AcceptDamage ignores all damage while it is false.
	/// </summary>
	public bool CanAcceptDamage
	{
		get;
		private set;
	}

	//#################################
	//IMoveable
	public float Speed
	{
		get;
		set;
	}

	public float MovingForce
	{
		get;
		set;
	}

	public float NormalizedSpeed
	{
		// Not clamped: Speed 10 gives 0.5, Speed 30 gives 1.5.
		get { return Speed / 20f; }
	}

	/// <summary>
	/// Set in Update, and nonzero only while the user train's handle brake is on.
	/// </summary>
	public float Deceleration
	{
		get;
		private set;
	}

	public Vector3 Velocity
	{
		get;
		private set;
	}

	//#######################################
	//Own properties

	public ISpeedProvider SpeedProvider { get; set; }

	public float BrakingForce
	{
		get;
		private set;
	}

	public float EmergencyBrakingRatio
	{
		get;
		protected set;
	}

	public bool IsLocomotive
	{
		get;
		private set;
	}

	public float BaseSmuggleCoefficient
	{
		get;
		private set;
	}

	public float BaseMass
	{
		get
		{
			return _baseMass;
		}
	}

	public float ContrabandDetection
	{
		get
		{
			// The upgrade's detection bonus is added to the base coefficient and the sum is
			// clamped, so 0.7 plus 0.5 yields 1.
			float smuggleBonus = smuggleUpgrade != null ? smuggleUpgrade.ContrabandDetection : 0f;
			return Mathf.Clamp01(BaseSmuggleCoefficient + smuggleBonus);
		}
	}

	public override bool IsStackable
	{
		get { return false; }
	}

	public override EItemType Type
	{
		get { return EItemType.Carriage; }
	}

	public override float Mass
	{
		get
		{
			// Cached total of base mass, the mass of characters parented to this carriage's Id,
			// the items on the grid keyed by UID, and the armor penalty. The cache persists until
			// InvalidateMass is called, so boarding crew or adding cargo needs that call before
			// the total changes.
			if (_totalMassIsValid) return _totalMass;
			//####################
			_totalMass = _baseMass;
			// Characters are looked up by Id while grid items are looked up by UID; these are two
			// separate identifiers.
			_totalMass += Singleton<CharacterManager>.instance == null ? 0f : Singleton<CharacterManager>.instance.Mass(Id);
			_totalMass += Game.itemManager.MassForGrid(UID);
			if (armorUpgrade != null)
			{
				_totalMass += armorUpgrade.MassPenalty;
			}

			_totalMassIsValid = true;
			return _totalMass;
		}
	}

	public void InvalidateMass()
	{
		_totalMassIsValid = false;
	}

	public float RamRatio { get; set; }

	public int MaxCrewCount
	{
		get;
		private set;
	}

	public int MaxPassengerSize
	{
		get;
		private set;
	}

	public EPassengerCarriageClass PassengerCarriageClass
	{
		get
		{
			return passengerCarriageClassUpgrade == null ? _basePassengerCarriageClass : passengerCarriageClassUpgrade.CarriageClass;
		}
	}

	public int MaxCargoVolume
	{
		get
		{
			return cargoUpgrade != null ? cargoUpgrade.MaxCargoVolume : _maxCargoVolumeBase;
		}
	}

	public int FreeCargoVolume
	{
		get
		{
			// Counts empty cargo cells in the grid rather than using MaxCargoVolume.
			return Grid.EmtpyCellsCount(ECellType.Cargo);
		}
	}

	public bool IsSepareateTender
	{
		get
		{
			return Tender != null && Engine == null;
		}
	}

	public bool IsServiceable
	{
		get
		{
			// Strictly greater: with BaseHp 200 and a coefficient of 0.3, Hp must exceed 60.
			return Hp > BaseHp * SpecialModifiersCharacter.Context.minHPCoefficientForServiceable;
		}
	}

	public Carriage ContainableCarriage { get; set; }

	public Wall Wall { get; private set; }
	public Floor Floor { get; private set; }
	public List<CarriageElement> CarriageElementList { get; set; }

	public CarriageElement Boiler { get; private set; }

	public Grid Grid { get; private set; }

	/// <summary>
	/// Link cells on the head and tail sides, used to cross into a neighbouring carriage, as
	/// SpawnFire does.
	/// </summary>
	public Cell CarriageLinkHead { get { return Grid.GetLinkCell(true); } }
	public Cell CarriageLinkTail { get { return Grid.GetLinkCell(false); } }

	public Cell[] WindowPoints
	{
		get
		{
			return _windowPoints;
		}
	}

	int IAttackable.Id
	{
		get
		{
			return Id;
		}
	}

	int IAttackable.ParentId
	{
		get
		{
			return ParentId;
		}
	}

	/// <summary>
	/// Set by AcceptDamage and forwarded to OnHpChanged, so listeners can tell critical hits apart.
	/// </summary>
	private bool IsCriticalDamage
	{
		get;
		set;
	}

	//engine
	public TrainEngine Engine
	{
		get;
		private set;
	}

	//
	public Tender Tender
	{
		get;
		private set;
	}

	public float CoalMass
	{
		get
		{
			return Tender == null ? 0.0f : Tender.CoalMass;
		}
	}

	public HealZone HealZone
	{
		get;
		private set;
	}

	public Vector3 TailJointOffset
	{
		get;
		private set;
	}

	public Vector3 HeadJointOffset
	{
		get;
		private set;
	}

	public Turret Turret
	{
		get
		{
			// Returns the contents of the first non-null slot cast to Turret; later slots are not
			// examined, so an empty first slot yields null.
			if (TurretSlots != null && TurretSlots.Length > 0)
			{
				foreach (TurretSlot turretSlot in TurretSlots)
				{
					if (turretSlot != null)
					{
						return turretSlot.Current as Turret;
					}
				}
			}

			return null;
		}
	}

	public TurretSlot[] TurretSlots
	{
		get;
		set;
	}

	public TurretSlot DeviceSlot
	{
		get;
		private set;
	}

	public float DamageByExcessMaxSpeed
	{
		get;
		private set;
	}

	public string SoundUri
	{
		get;
		protected set;
	}

	public float Width
	{
		get;
		protected set;
	}

	public float Length
	{
		get;
		protected set;
	}

	/// <summary>
	/// Grid identifier used by the item manager and by turret placement. It is assigned in
	/// ApplyModifiers or SetNewUID, separately from Id.
	/// </summary>
	public int UID
	{
		get;
		private set;
	}

	public float Hp
	{
		get
		{
			return _hp;
		}
		set
		{
			// Acts only when the value really changes. It marks the tooltip dirty and notifies
			// OnHpChanged before any death handling, so listeners still see the critical flag of
			// the final hit. At zero or below it enters the Death state, relocates or kills
			// occupants, destroys grid items and detaches this carriage from the user train.
			if (MathHelper.AreFloatsNotEqual(value, _hp))
			{
				_hp = value;
				_isToolTipDirty = true;

				if (OnHpChanged != null)
				{
					OnHpChanged(_hp, IsCriticalDamage);
				}

				if (value <= 0f)
				{
					PrimaryState = BaseState.Factory.Death;
					DestroyParticipatedEntities();

					//removing carriage from train
					Train.userTrain.DetachCarriage(this);
				}
			}
		}
	}

	public Action<Fire> OnSpawnFire { get; set; }
	public Action<FixPoint, Vector3, bool> OnSpawnFixPoint { get; set; }
	public Action<bool> OnShowItemViews { get; set; }

	public Action OnDisconnectedFromTrain { get; set; }

	public bool IsConnecterToTrain
	{
		get
		{
			return this._isConnectedToTrain;
		}
		// The setting is passed on to the carried carriage, so both report the same connection
		// state.
		set
		{
			this._isConnectedToTrain = value;

			if (ContainableCarriage != null)
			{
				ContainableCarriage.IsConnecterToTrain = value;
			}
		}
	}

	public ECarriageType CarriageType
	{
		get;
		private set;
	}

	public bool IsConnectedToCarriage
	{
		get
		{
			return false;
		}
	}

	public Vector3 AttackOffset
	{
		get { return defaultGridOffset; }
	}

	/// <summary>
	/// Resolves the engine, tender and heal-zone contexts, using the prefab when one is set and the
	/// URI otherwise. It also creates turret and device slots. Entries in turretContexts stay null
	/// here, so the overload below leaves the slots empty; ApplyModifiers fills them from save
	/// data.
	/// </summary>
	protected override Carriage InitWithContext(CarriageContext context)
	{
		MovingForce = 1.0f;
		_isToolTipDirty = true;
		// trainEngine context
		TrainEngineContext engineContext = null;
		// A Unity object reference tests false when unassigned or destroyed.
		if (context.enginePrefab)
		{
			engineContext = TrainEngine.Factory.Instance.GetContextFromPrefab(context.enginePrefab);
		}
		else
		{
			engineContext = TrainEngine.Factory.Instance.GetContextFromUri(context.engineUri);
		}

		// tender context
		TenderContext tenderContext = null;
		if (context.tenderPrefab)
		{
			tenderContext = Tender.Factory.Instance.GetContextFromPrefab(context.tenderPrefab);
		}
		else
		{
			tenderContext = Tender.Factory.Instance.GetContextFromUri(context.tenderUri);
		}

		// heal zone context
		HealZoneContext healZoneContext = null;
		if (context.healingRoomPrefab)
		{
			healZoneContext = HealZone.Factory.Instance.GetContextFromPrefab(context.healingRoomPrefab);
		}
		else
		{
			healZoneContext = HealZone.Factory.Instance.GetContextFromUri(context.healingRoomUri);
		}

		// turret zone context
		TurretContext[] turretContexts = null;
		// TurretSlots stays null when the context has no turrets, and every later user checks for
		// that.
		if (context.turrets != null && context.turrets.Length > 0)
		{
			TurretSlots = new TurretSlot[context.turrets.Length];
			turretContexts = new TurretContext[context.turrets.Length];

			for (int i = 0; i < context.turrets.Length; i++)
			{
				TurretSlots[i] = new TurretSlot(EItemType.Turret, context.turrets[i].position);
			}
		}

		// A device slot exists only when the context device is enabled; the item in it is added
		// after loading, in ApplyModifiers.
		if (context.device != null && context.device.isEnabled)
		{
			DeviceSlot = new TurretSlot(EItemType.EconomyItemContainer, context.device.position);
		}

		return InitWithContext(context, engineContext, tenderContext, healZoneContext, turretContexts);
	}

	/// <summary>
	/// The order matters here. The grid must exist before turrets take cells. Engine, Tender and
	/// HealZone must exist before InitUpgrades, because upgrades subscribe to their methods and the
	/// cargo upgrade walks Grid.Cells.
	/// </summary>
	public Carriage InitWithContext(CarriageContext context, TrainEngineContext engineContext, TenderContext tenderContext, HealZoneContext healZoneContext, TurretContext[] turretContexts)
	{
		InitItem(context);

		SoundUri = context.soundsUri;

		CarriageUpgradeUIUri = context.carriageUpgradeUIUri;

		CarriageType = context.carriageType;
		Width = context.width;
		Length = context.length;

		TailJointOffset = context.tailJointOffset;
		HeadJointOffset = context.headJointOffset;

		MaxCrewCount = context.maxCrewSize;
		MaxPassengerSize = context.maxPassengerSize;

		_basePassengerCarriageClass = context.passengerCarriageClass;

		_maxCargoVolumeBase = context.goodsVolume;

		// Base armor is thickness times density, for example 0.5 × 4 = 2.
		_baseArmor = context.armorThickness * context.armorDensity;
		_baseDurability = context.durability;
		_baseFlammability = context.flammability;

		BaseSmuggleCoefficient = context.smuggleCoefficient;

		// Both values come from the context. Hp goes through the setter, so a subscribed
		// OnHpChanged fires for any nonzero starting value.
		BaseHp = Hp = context.hp;
		MaxFixPointCountInCarriage = context.maxFixPointCountInCarriage;

		EmergencyBrakingRatio = context.emergencyBrakingRatio;
		RamRatio = context.ramRatio;

		ParentId = -1;
		Speed = 0.0f;

		// Id is the key that CharacterManager, FireManager and FixManager use to group this
		// carriage's entities.
		Id = NextId;
		// Equal to the initial _previousDirection, so this assignment pushes no rotation
		// adjustments.
		Direction = DefaultConstants.RailroadDirection;

		DamageByExcessMaxSpeed = context.damageByExcessMaxSpeed;

		yearStartUsing = context.yearStartUsing;
		yearFinishUsing = context.yearFinishUsing;

		creatorName = context.creatorName;
		historyImage = context.historyImage;
		wikiUri = context.wikiUri;
		historicalDescription = context.historicalDescription;

		BrakingForce = context.brakingForce;
		// Converts to metres, matching UpdateMileage: a rate of 1.5 with a base of 400 km gives
		// 600000.
		MaxMileage = context.maxMileageRate * SpecialModifiersTrain.Context.maxMileageBaseKm * 1000.0f;

		// Init Cell grid.
		if (context.Cells != null)
		{
			// Without context cells the grid is an empty Grid, and _windowPoints stays null.
			CreateGrid(context);
		}
		else
		{
			Grid = new Grid();
		}

		//Initing engine
		if (engineContext != null)
		{
			Engine = TrainEngine.Factory.Instance.CreateModel(engineContext, this);
		}

		//initing tender
		if (tenderContext != null)
		{
			Tender = Tender.Factory.Instance.CreateModel(tenderContext, this);
		}

		// A carriage with either an engine or a tender counts as a locomotive; this flag also
		// selects the breakage context list used in the tooltip.
		IsLocomotive = Tender != null || Engine != null;
		CanAcceptDamage = !(Tender != null && Engine == null);

		if (healZoneContext != null)
		{
			HealZone = HealZone.Factory.Instance.CreateModel(healZoneContext);
			// Ties the heal zone to this carriage's Id, the same key the managers use.
			HealZone.ParentId = Id;
		}

		//Spawning common turrets if you have some
		if (turretContexts != null && turretContexts.Length > 0)
		{
			// Slot i pairs with context i. The turret occupies the cell at the slot's column and
			// row and is initialised with that cell's position, action direction, the grid and
			// UID.
			for (int i = 0, count = turretContexts.Length; i < count; ++i)
			{
				TurretContext turretContext = turretContexts[i];

				if (turretContext != null)
				{
					Turret turret = Turret.Factory.Instance.CreateModel(turretContext);
					Cell cell = Grid[TurretSlots[i].CellPosition.col, TurretSlots[i].CellPosition.row];

					TurretSlots[i].AddItem(turret);
					Game.itemManager.RegisterItem(turret);
					cell.Occupy(turret);
					turret.Init(cell.Position, cell.ActionDirection, Grid, UID);
				}
			}
		}

		//DeviceSlot not inited here because it inited after load

		Position = Vector3.zero;
		// Init movement data
		Data = new RailroadMovementData(Length, Direction);
		// A new carriage starts stopped; Update later switches between roll and stop based on
		// speed.
		PrimaryState = BaseState.Factory.CarriageStop;

		Wall = new Wall(context.wallEvasion, context.acceptDamageCoeff, this);
		// The floor's evasion is the wall evasion scaled by floorCoeff, for example 0.4 × 0.5 =
		// 0.2.
		Floor = new Floor(context.floorCoeff, context.wallEvasion * context.floorCoeff, context.acceptDamageCoeff, this);

		// Only wheel and boiler slots become elements; other fix types are skipped. The list stays
		// null when the context has no slot list.
		if (context.CarriageElementSlotList != null)
		{
			CarriageElementList = new List<CarriageElement>();
			foreach (FixSlot fixSlot in context.CarriageElementSlotList)
			{
				if (fixSlot.fixType == EFixPointType.Wheel)
				{
					CarriageElementList.Add(new Wheel(this, fixSlot, false));
				}
				else if (fixSlot.fixType == EFixPointType.Boiler)
				{
					Boiler = new Boiler(this, fixSlot, false);
					CarriageElementList.Add(Boiler);
				}
			}
		}

		// Starts with no saved breakages; ApplyModifiers rebuilds it from save data and passes it
		// to the engine.
		Breakage = CarriageBreakage.Factory.Create(this, null);
		// Local-frame box centred at the origin: Length along x, height 5, Width along z. IsInside
		// and Intersects test rotated points against it.
		boundingBox = new Bounds(Vector3.zero, new Vector3(Length, 5, Width));

		// Runs last, because upgrades bind to the grid, engine, tender and heal zone created
		// above.
		InitUpgrades(context.upgadesContext);

		return this;
	}

	/// <summary>
	/// Drives both FixPointCountForHP and each fix point's base HP of BaseHp / (count + 1).
	/// </summary>
	private int MaxFixPointCountInCarriage
	{
		get;
		set;
	}

	public void SetNewUID(int uid)
	{
		UID = uid;
	}

	public override UnityEngine.Vector3 Position
	{
		get
		{
			return base.Position;
		}
		set
		{
			// Computes the move delta and applies it to managed entities, the grid and the
			// sub-parts before base.Position changes. A zero delta skips all of those adjustments.
			Vector3 prevPos = base.Position;
			Vector3 offsetRB = value - prevPos;
			int parentId = Id;

			if (offsetRB.sqrMagnitude > 0)
			{
				if (Singleton<CharacterManager>.instance != null)
				{
					Singleton<CharacterManager>.instance.AdjustPosition(parentId, offsetRB);
				}

				if (Singleton<FireManager>.instance != null)
				{
					Singleton<FireManager>.instance.AdjustPosition(parentId, offsetRB);
				}

				if (Singleton<FixManager>.instance != null)
				{
					Singleton<FixManager>.instance.AdjustPosition(parentId, offsetRB);
				}

				if (Grid != null)
				{
					Grid.AdjustPosition(offsetRB);
				}

				if (HealZone != null)
				{
					HealZone.AdjustPosition(offsetRB);
				}

				if (Tender != null)
				{
					Tender.AdjustPosition(offsetRB);
				}

				if (Engine != null)
				{
					Engine.AdjustPosition(offsetRB);
				}
			}

			base.Position = value;

			// At a station the carried carriage trails behind along Direction. With lengths 10 and
			// 8 it sits (10 + 8) / 2 + 1 = 10 units back.
			if (Game.IsStation && ContainableCarriage != null)
			{
				ContainableCarriage.Position = Position - Quaternion.LookRotation(Direction) * new Vector3(0, 0, (ContainableCarriage.Length + Length) / 2 + 1);
			}
		}
	}

	public override UnityEngine.Vector3 Direction
	{
		set
		{
			// s is the 2D cross product on XZ and gives the turn side, while Acos of the dot
			// product gives the unsigned angle. Both vectors are therefore expected to be unit
			// length in XZ. A quarter turn from the default direction yields ±90.
			if (MathHelper.IsFloatNotNull((_previousDirection - value).sqrMagnitude))
			{
				float s = _defaultDirection.x * value.z - _defaultDirection.z * value.x;
				float correctionAngle = Mathf.Sign(s) * Mathf.Acos(_defaultDirection.x * value.x + _defaultDirection.z * value.z) * Mathf.Rad2Deg;
				// Only the change since the last applied angle is pushed. Going from 30 to 45
				// degrees rotates everything aboard by -15 around the current position.
				float angleOffset = correctionAngle - _correctionAngle;

				if (Mathf.Abs(angleOffset) > 0)
				{
					_correctionAngle = correctionAngle;

					Vector3 position = Position;
					int parentId = Id;

					//здесь команда с корректировкой относительно нового направления
					Quaternion rotationQuaternionDummy = Quaternion.AngleAxis(-angleOffset, DefaultConstants.DefaultRotationAxis);

					if (Singleton<CharacterManager>.instance != null)
					{
						Singleton<CharacterManager>.instance.AdjustRotation(parentId, position, rotationQuaternionDummy);
					}

					if (Singleton<FireManager>.instance != null)
					{
						Singleton<FireManager>.instance.AdjustRotation(parentId, position, rotationQuaternionDummy);
					}

					if (Singleton<FixManager>.instance != null)
					{
						Singleton<FixManager>.instance.AdjustRotation(parentId, position, rotationQuaternionDummy);
					}

					if (Grid != null)
					{
						Grid.SetDirection(position, rotationQuaternionDummy, value);
					}

					if (HealZone != null)
					{
						HealZone.AdjustRotation(position, rotationQuaternionDummy);
					}

					if (Tender != null)
					{
						Tender.AdjustRotation(position, rotationQuaternionDummy);
					}

					if (Engine != null)
					{
						Engine.AdjustRotation(rotationQuaternionDummy);
					}
				}

				// Recorded even when the angle did not change, so a later identical value is
				// skipped.
				_previousDirection = value;
			}
			base.Direction = value;

			// Only a top-level carriage (ParentId -1) passes its direction on to the carried
			// carriage.
			if (ContainableCarriage != null && ParentId == -1)
			{
				ContainableCarriage.Direction = value;
			}
		}
		get
		{
			return base.Direction;
		}
	}

	public IRailroadMovable MovableHead
	{
		get
		{
			return _movableHead;
		}
		set
		{
			_movableHead = value;
		}
	}

	public RailroadMovementData Data
	{
		get
		{
			return _data;
		}
		set
		{
			_data = value;
		}
	}

	/// <summary>
	/// Restores railroad movement data for the current length and direction, drops the head link
	/// and resets any turrets in the turret slots and device slot.
	/// </summary>
	public void ResetMoveable()
	{
		_data = new RailroadMovementData(Length, Direction);
		_movableHead = null;

		if (TurretSlots != null)
		{
			for (int i = 0; i < TurretSlots.Length; ++i)
			{
				TurretSlot slot = TurretSlots[i];

				if (slot != null && slot.Current != null)
				{
					Turret turret = slot.Current as Turret;

					if (turret != null)
					{
						turret.Reset();
					}
				}
			}
		}

		if (DeviceSlot != null && DeviceSlot.Current != null)
		{
			Turret turret = DeviceSlot.Current as Turret;

			if (turret != null)
			{
				turret.Reset();
			}
		}
	}
	//######################################
	//Own methods

	public void CreateGrid(CarriageContext carriageContexts)
	{
		// The grid gets this carriage's Id as owner and the default vertical offset. Window cells
		// are gathered once, here.
		Grid = new Grid(carriageContexts.Cells, carriageContexts.ColumnCount, carriageContexts.RowCount, Id, defaultGridOffset.y, 1f);

		List<Cell> windowPoints = new List<Cell>();
		for (int i = 0; i < Grid.Cells.Length; i++)
		{
			if (Grid.Cells[i].IsWindowPoint)
			{
				windowPoints.Add(Grid.Cells[i]);
			}
		}

		_windowPoints = windowPoints.ToArray();
	}

	/// <summary>
	/// Looks up the cell under a position in the grid; callers treat a null result as "not on this
	/// carriage".
	/// </summary>
	public Cell GetCellForPos(Vector3 pos)
	{
		return Grid.GetCellForPos(pos, false);
	}

	/// <summary>
	/// Gathers slots from the heal zone, turrets, an ISlotsProvider device, the tender and the
	/// engine, and returns those within 0.01 units (squared distance ≤ 0.0001). It returns null
	/// when no part has any slots, but an empty array when slots exist and none match.
	/// </summary>
	public BaseSlot[] GetSlotsForPos(Vector3 poition)
	{
		List<BaseSlot> slots = new List<BaseSlot>();

		if (HealZone != null)
		{
			slots.AddRange(HealZone.Slots);
		}

		if (TurretSlots != null)
		{
			for (int i = 0; i < TurretSlots.Length; ++i)
			{
				// Assumes every entry of TurretSlots is non-null.
				Turret turret = TurretSlots[i].Current as Turret;

				if (turret != null)
				{
					slots.AddRange(turret.Slots);
				}
			}
		}

		if (DeviceSlot != null && DeviceSlot.Current != null)
		{
			ISlotsProvider slotsProvider = DeviceSlot.Current as ISlotsProvider;

			if (slotsProvider != null)
			{
				slots.AddRange(slotsProvider.Slots);
			}
		}

		if (Tender != null)
		{
			slots.AddRange(Tender.Slots);
		}

		if (Engine != null)
		{
			slots.AddRange(Engine.Slots);
		}

		if (slots.Count > 0)
		{
			List<BaseSlot> result = new List<BaseSlot>();
			for (int i = 0; i < slots.Count; i++)
			{
				if (Vector3.SqrMagnitude(poition - slots[i].Position) <= 0.0001f)
				{
					result.Add(slots[i]);
				}
			}

			return result.ToArray();
		}

		return null;
	}

	public Cell GetNearestEmptyCell(Character character, Cell targetCell, int radius = 1, bool checkForFire = true)
	{
		// A character parented elsewhere starts from the nearest link cell into this carriage;
		// otherwise it starts from the cell it stands on.
		Cell characterCell = Id != character.ParentId ? Train.userTrain.FindNearestLinkCellInTargetCarriage(character, this) : GetCellForPos(character.Position);

		// An AI character already within radius of the target keeps its cell. For radius 1 the
		// limit is 1.001 squared, so with 1-unit cells an orthogonal neighbour qualifies and a
		// diagonal one (2) does not.
		if (character.IsAIControlled && characterCell.CharacterCanStay(character) && Vector3.SqrMagnitude(characterCell.Position - targetCell.Position) <= radius * radius + 0.001f)
		{
			return characterCell;
		}

		Cell nearestCell = null;
		float distance = float.MaxValue;

		List<Cell> cells = CellArea(targetCell, radius);
		for (int i = 0; i < cells.Count; i++)
		{
			Cell cell = cells[i];
			if (cell == targetCell)
			{
				continue;
			}

			// With checkForFire, any occupant blocks a cell; without it, only characters do. A
			// cell the character itself occupies is never blocked.
			bool isOccupied = checkForFire ? cell.IsOccupiedByAny : cell.IsOccupiedByCharacter();
			if ((isOccupied && !cell.IsOccupied(character)) || cell.IsDisabled)
			{
				continue;
			}

			// Distance is measured from the character's cell, so the reachable free cell closest
			// to the character wins; the result is null when none is free.
			float d = Vector3.SqrMagnitude(cell.Position - characterCell.Position);
			if (d < distance)
			{
				distance = d;
				nearestCell = cell;
			}
		}

		return nearestCell;
	}

	public bool HasEmptyCell(Character character, Cell targetCell, int radius = 1)
	{
		// Uses the same filter as GetNearestEmptyCell with checkForFire set: any other occupant or
		// a disabled cell disqualifies.
		List<Cell> cells = CellArea(targetCell, radius);
		for (int i = 0, count = cells.Count; i < count; ++i)
		{
			Cell cell = cells[i];
			if (cell == targetCell || (cell.IsOccupiedByAny && !cell.IsOccupied(character)) || cell.IsDisabled)
			{
				continue;
			}

			return true;
		}

		return false;
	}

	public bool HasFireAround(Cell cell, int radius = 1)
	{
		List<Cell> cells = CellArea(cell, radius);
		for (int i = 0; i < cells.Count; i++)
		{
			if (cells[i].IsOccupiedByFire())
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns a new list, so unlike CellArea's buffer it stays valid across later area queries.
	/// </summary>
	public List<Cell> GetFreeCells(Cell cell, Func<Cell, bool> isOccupiedBy, int radius = 1)
	{
		List<Cell> freeCells = new List<Cell>();
		List<Cell> cells = CellArea(cell, radius);
		for (int i = 0; i < cells.Count; i++)
		{
			Cell c = cells[i];
			if (!isOccupiedBy(c) && !c.IsDisabled)
			{
				freeCells.Add(c);
			}
		}

		return freeCells;
	}

	public bool TryToEnterCharacter(Character character)
	{
		List<Cell> filteredCells;
		if (OwnershipHelper.CarriageHaveEmptySpace(this, out filteredCells, true))
		{
			// Picks a random cell among those OwnershipHelper reports free, then records the
			// person's location as the current station.
			Cell cell = filteredCells[UnityEngine.Random.Range(0, filteredCells.Count)];
			EnterCharacter(character, cell);
			Game.personPool.UpdateLocation(character, Station.Instance);
			return true;
		}

		return false;
	}

	public void ShowItemViews(bool show)
	{
		if (OnShowItemViews != null)
		{
			OnShowItemViews(show);
		}
	}

	/// <summary>
	/// Requires a non-empty list; spawns fire in the cell nearest the contact point.
	/// </summary>
	private Fire SortCellsAndSpawnFire(List<Cell> freeCells, Vector3 localContactPoint, FireType fireType)
	{
		Cell nearestCell = freeCells[0];
		if (freeCells.Count > 1)
		{
			float distance = (nearestCell.Position - localContactPoint).sqrMagnitude;

			for (int i = 1; i < freeCells.Count; i++)
			{
				float d = (freeCells[i].Position - localContactPoint).sqrMagnitude;
				if (d < distance)
				{
					nearestCell = freeCells[i];
					distance = d;
				}
			}
		}

		return SpawnFireInternal(nearestCell, fireType);
	}

	public void EnterCharacter(Character character, Cell cell = null)
	{
		Vector3 characterPosition = cell == null ? Position : cell.Position;

		// When no cell is given, or the given one already holds a character, the nearest free cell
		// to the requested position (or the carriage centre) is used instead.
		if (cell == null || cell.IsOccupiedByCharacter())
		{
			List<Cell> filteredCells;
			if (OwnershipHelper.CarriageHaveEmptySpace(this, out filteredCells, true))
			{
				cell = OwnershipHelper.FindNearestCell(characterPosition, filteredCells);
			}
		}

		if (cell != null)
		{
			character.ParentId = Id;
			character.Position = cell.Position;
			// The character is moved onto the cell either way; the occupancy is recorded only when
			// the cell allows it.
			if (cell.CharacterCanOccupy(character))
			{
				cell.Occupy(character);
			}
			CheckEnterDriver(character);
		}
		else
		{
			// Reached only when no free cell was found; the character is left unchanged.
			Debug.LogWarning("Carriage have no space for spawn!");
		}
	}

	public Cell GetNearestDoor(Vector3 position)
	{
		Cell cell = null;
		float distance = float.MaxValue;

		// Picks the door cell with the smallest squared distance; returns null when the grid has
		// no door points.
		List<Cell> cells = Grid.GetCells(ECellType.DoorPoint);
		if (cells != null)
		{
			for (int i = 0, count = cells.Count; i < count; ++i)
			{
				float d = Vector3.SqrMagnitude(position - cells[i].Position);
				if (d < distance)
				{
					distance = d;
					cell = cells[i];
				}
			}
		}
		else
		{
			Debug.LogWarning(Name + " doesn't contain door points!");
		}

		return cell;
	}

	/// <summary>
	/// Applies only in the user train's locomotive or tender carriage. A crew member becomes driver
	/// when there is none or when their skill is strictly higher, so on a tie the current driver
	/// stays.
	/// </summary>
	public void CheckEnterDriver(Character character)
	{
		if (character.IsCrewMember)
		{
			Train train = Train.userTrain;
			if (train != null && (this == train.Locomotive || this == train.TenderCarriage))
			{
				if (train.Driver == null || train.Driver.DrivingSkill.SkillLevel < character.DrivingSkill.SkillLevel)
				{
					train.Driver = character;
				}
			}
		}
	}

	/// <summary>
	/// Clears the driver only when this carriage is the locomotive or tender and the leaving
	/// character is the current driver.
	/// </summary>
	public void CheckLeaveDriver(Character character)
	{
		Train train = Train.userTrain;
		if (train != null && (this == train.Locomotive || this == train.TenderCarriage))
		{
			if (character == train.Driver)
			{
				train.Driver = null;
			}
		}
	}

	public void LeaveCharacter(Character character)
	{
		Cell cell = GetCellForPos(character.Position);
		if (cell != null)
		{
			cell.Release(character);
		}
		CheckLeaveDriver(character);
	}

	//fire & fix point stuff
	private void SpawnFixPointsIfNeeded(Vector3 contactPoint)
	{
		// Tops up to the count that current HP calls for. With 3 max points at half HP the target
		// is floor(4 - 4 × 0.5) = 2, so one existing point means one more spawns; a surplus gives
		// a negative count and the loop does nothing.
		int fixpointsCount = Singleton<FixManager>.instance.GetCountForParent(Id);
		int maxFixPointCount = FixPointCountForHP(_hp, true);
		int count = maxFixPointCount - fixpointsCount;

		for (int i = 0; i < count; ++i)
		{
			SpawnFixPoint(contactPoint);
		}
	}

	public FixPoint SpawnFixPoint(Vector3 contactPoint, CarriageElement carriageElement = null)
	{
		//здесь нужно спавнить и размещать точку фикса

		Vector3 position = Position;
		// The contact point is turned into a carriage-relative position to find the hit cell.
		Vector3 localPosition = contactPoint - position;

		Cell cell = GetCellForPos(localPosition);
		// A radius of ColumnCount covers the whole grid, so any enabled free cell can be chosen;
		// the method returns null if none exists.
		List<Cell> filteredCells = GetFreeCells(cell, Cell.IsEnabledForFix, Grid.ColumnCount);
		if (filteredCells.Count == 0)
		{
			return null;
		}

		cell = filteredCells[0];
		if (filteredCells.Count > 1)
		{
			float distanceSqr = (cell.Position - contactPoint).sqrMagnitude;

			for (int i = 1; i < filteredCells.Count; i++)
			{
				float dSqr = (filteredCells[i].Position - contactPoint).sqrMagnitude;
				if (dSqr < distanceSqr)
				{
					cell = filteredCells[i];
					distanceSqr = dSqr;
				}
			}
		}

		return SpawnFixPointInternal(cell);
	}

	private FixPoint SpawnFixPointInternal(Cell cell)
	{
		FixPointContext fixPointContext = FixPoint.Factory.Instance.GetContextFromUri("Database/System/InteractiveObj/FixPoints/Model/FixPoint_model");
		// Each fix point's base HP is BaseHp / (MaxFixPointCountInCarriage + 1): 400 / (3 + 1) =
		// 100.
		fixPointContext.baseHp = BaseHp / (MaxFixPointCountInCarriage + 1);

		FixPoint fixPoint = FixPoint.Factory.Instance.CreateModel(fixPointContext);
		fixPoint.Fixable = this;
		// Starts at 1 HP.
		fixPoint.Hp = 1f;

		Vector3 localPosition = Grid.LocalCellPosition(cell);

		fixPoint.Position = cell.Position;
		fixPoint.Direction = cell.Direction;
		fixPoint.ParentId = Id;

		cell.Occupy(fixPoint);
		// A fix point next to fire starts Disabled; UpdateFixPointState re-evaluates this whenever
		// fire spawns or is removed.
		fixPoint.PrimaryState = HasFireAround(cell) ? BaseState.Factory.Disabled : BaseState.Factory.Enabled;

		Singleton<FixManager>.instance.Add(fixPoint);

		if (OnSpawnFixPoint != null)
		{
			// The view receives the grid-local position of the cell.
			OnSpawnFixPoint(fixPoint, localPosition, false);
		}

		return fixPoint;
	}

	/// <summary>
	/// Compares existing fix points with the count wanted at current HP (repair mode) and zeroes
	/// the Hp of the surplus, in list order. At a station any point qualifies; elsewhere only
	/// points under repair.
	/// </summary>
	private void CheckFixPoints()
	{
		int fixpointsCount = Singleton<FixManager>.instance.GetCountForParent(Id);
		List<FixPoint> fixPoints = Singleton<FixManager>.instance.Entities(Id);
		int count = FixPointCountForHP(Hp, false);
		int dFixPoint = fixpointsCount - count;

		if (dFixPoint > 0)
		{
			for (int i = 0; i < fixPoints.Count; i++)
			{
				bool isUsing = Game.IsStation || fixPoints[i].PrimaryState == BaseState.Factory.UnderRepair;

				if (isUsing)
				{
					fixPoints[i].Hp = 0f;
					if (--dFixPoint == 0)
						break;
				}
			}

			if (dFixPoint > 0)
			{
				for (int i = 0; i < fixPoints.Count; i++)
				{
					if (fixPoints[i].Hp > 0f)
					{
						if (--dFixPoint == 0)
							break;
					}
				}
			}
		}
	}

	public Fire SpawnFire(Vector3 localContactPoint, FireType fireType)
	{
		// The protection's FireSpawnChance is compared against a random roll and blocks the fire
		// when it is higher, so a value of 0.3 suppresses about 30% of spawns.
		if (fireType == FireType.None || (fireProtection != null && fireProtection.FireSpawnChance > UnityEngine.Random.value))
		{
			return null;
		}

		Cell cell = Grid.GetCellForPos(localContactPoint);

		// First tries the 3×3 neighbourhood around the hit cell.
		List<Cell> filteredCells = GetFreeCells(cell, Cell.IsEnabledForFire, 1);
		if (filteredCells.Count == 0)
		{
			Cell targetHeadCell = null;
			Carriage targetHeadCarriage = null;
			// When the hit is on an edge column and nothing nearby is free, the fire moves to the
			// adjacent carriage: column 0 goes to the tail neighbour's head link cell, the last
			// column to the head neighbour's tail link cell. A full interior neighbourhood yields
			// no fire.
			if (cell.column == 0)
			{
				targetHeadCarriage = Train.userTrain.GetTailCarriage(this);
				if (targetHeadCarriage == null)
				{
					return null;
				}

				targetHeadCell = targetHeadCarriage.CarriageLinkHead;
			}
			else if (cell.column == Grid.ColumnCount - 1)
			{
				targetHeadCarriage = Train.userTrain.GetHeadCarriage(this);
				if (targetHeadCarriage == null)
				{
					return null;
				}

				targetHeadCell = targetHeadCarriage.CarriageLinkTail;
			}

			if (targetHeadCarriage != null && targetHeadCell != null)
			{
				// The radius grows from 1 until some free cell appears in the neighbour's grid.
				for (int i = 1; i < targetHeadCarriage.Grid.ColumnCount; ++i)
				{
					filteredCells = targetHeadCarriage.GetFreeCells(targetHeadCell, Cell.IsEnabledForFire, i);
					if (filteredCells.Count > 0)
					{
						break;
					}
				}

				if (filteredCells.Count > 0)
				{
					// Passing the first cell's own position as the reference makes the sort pick
					// that cell, at distance zero.
					return targetHeadCarriage.SortCellsAndSpawnFire(filteredCells, filteredCells[0].Position, fireType);
				}
			}

			return null;
		}

		return SortCellsAndSpawnFire(filteredCells, localContactPoint, fireType);
	}

	private Fire SpawnFireInternal(Cell cell, FireType fireType)
	{
		Fire fire = Fire.Factory.Instance.CreateModelFromUri("Database/System/InteractiveObj/Test/DefaultFire");
		fire.Flammable = this;
		fire.SetState(fireType);
		fire.Position = cell.Position;
		fire.ParentId = Id;

		// Registers and places the fire, then refreshes nearby fix points so any beside it become
		// Disabled.
		Singleton<FireManager>.instance.AddFire(fire);
		cell.Occupy(fire);
		UpdateFixPointState(cell);

		if (OnSpawnFire != null)
		{
			OnSpawnFire(fire);
		}

		return fire;
	}

	/// <summary>
	/// Each character moves to the nearest carriage when that differs from its current parent;
	/// otherwise it is removed from the planner and killed. Every damageable grid item then takes
	/// damage equal to its BaseHp, flagged critical.
	/// </summary>
	private void DestroyParticipatedEntities()
	{
		if (Singleton<CharacterManager>.instance != null)
		{
			List<Character> characters = Singleton<CharacterManager>.instance.Entities(Id);
			for (int i = 0; i < characters.Count; i++)
			{
				Character character = characters[i];
				Carriage nearestCarriage = Train.userTrain.NearestCarriage(character.Position, true);

				if (nearestCarriage != null && character.ParentId != nearestCarriage.Id)
				{
					character.ParentId = nearestCarriage.Id;
				}
				else
				{
					if (Singleton<GOAP.Planner>.instance != null)
					{
						Singleton<GOAP.Planner>.instance.Remove(character);
					}

					character.Kill();
				}
			}
		}

		if (Game.itemManager != null)
		{
			List<int> gridIds = Game.itemManager.ItemsByGridId(UID);
			foreach (int gridId in gridIds)
			{
				IDamageable damageable = Game.itemManager.ItemById(gridId) as IDamageable;
				if (damageable != null)
				{
					damageable.AcceptDamage(damageable.BaseHp, true, Vector3.zero, null);
				}
			}
		}
	}

	public void DisconnectFromTrain()
	{
		// The callback fires once and is then cleared, so it never runs twice for one disconnect.
		if (OnDisconnectedFromTrain != null)
		{
			OnDisconnectedFromTrain();
			OnDisconnectedFromTrain = null;
		}

		IsConnecterToTrain = false;

		if (Singleton<CharacterManager>.instance != null)
		{
			List<Character> characters = Singleton<CharacterManager>.instance.Entities(Id);
			for (int i = 0; i < characters.Count; i++)
			{
				Character character = characters[i];
				Carriage nearestCarriage = Train.userTrain.NearestCarriage(character.Position, true);

				// Characters that can reach another carriage are reparented to it; the rest leave
				// the planner and revert to idle AI control.
				if (nearestCarriage != null && character.ParentId != nearestCarriage.Id)
				{
					character.ParentId = nearestCarriage.Id;
				}
				else
				{
					if (Singleton<GOAP.Planner>.instance != null)
					{
						Singleton<GOAP.Planner>.instance.Remove(character);
					}

					character.IsAIControlled = true;
					character.PrimaryState = BaseState.Factory.None;
					character.PrimaryState = BaseState.Factory.Idle;
				}
			}
		}

		PrimaryState = BaseState.Factory.CarriageDetached;
	}

	public override void ApplyModifiers(ItemSaveData saveData)
	{
		Quality = saveData.quality;
		// A carriage is never stacked, so the count is forced to 1.
		_count = 1;
	}

	public void RepairHealZone()
	{
		if (HealZone == null)
		{
			return;
		}

		HealZone.RepairKitHp = HealZone.RepairKitBaseHp;
	}

	/// <summary>
	/// Must follow InitWithContext, because it writes into TurretSlots, DeviceSlot, Grid, Tender
	/// and HealZone.
	/// </summary>
	public void ApplyModifiers(CarriageData data)
	{
		ApplyModifiers(data.carriageSaveData);

		CarriageModifiersContext modifiers = data.modifiersContext;
		// HP is restored as a fraction of base, for example 0.75 × 200 = 150, written directly so
		// no callback or death handling runs.
		_hp = modifiers.hpModifier * BaseHp;
		Mileage = modifiers.mileage;

		// A saved UID of 0 means none was assigned yet, so the player issues a new one.
		if (modifiers.uid == 0)
		{
			UID = Game.player.GetNextCarriageUID();
			if (_drawDebug)
			{
				Debug.Log("Set new uid for " + Name + " : " + UID);
			}
		}
		else
		{
			UID = modifiers.uid;
		}

		ApplyCarriageUpgrades(modifiers.upgradesSaveData);

		if (modifiers.turretSaveData != null)
		{
			// Saved turret i goes into slot i, so the saved array must not be longer than
			// TurretSlots; an itemTypeUID of -1 marks an empty slot.
			for (int i = 0; i < modifiers.turretSaveData.Length; ++i)
			{
				TurretSaveData turretSaveData = modifiers.turretSaveData[i];

				if (turretSaveData != null && turretSaveData.itemTypeUID != -1)
				{
					TurretContextHolder context = ItemDataBase.GetItem<TurretContextHolder, TurretContext>(turretSaveData.itemTypeUID);
					if (context != null)
					{
						Turret turret = Turret.Factory.Instance.CreateModel(context.Context, turretSaveData);
						turret.Weapon.ApplyModifiers(turretSaveData.weaponModifiers);

						TurretSlots[i].AddItem(turret);
						Game.itemManager.RegisterItem(turret);

						Cell cell = Grid.GetCell(TurretSlots[i].CellPosition);

						if (cell != null)
						{
							cell.Occupy(turret);
							turret.Init(cell.Position, cell.ActionDirection, Grid, UID);
						}
						else
						{
							Debug.LogWarning("Can't adjust turret position");
						}
					}
					else
					{
						Debug.LogError("Can't create turret with UID " + turretSaveData.itemTypeUID);
					}
				}
			}
		}

		var deviceSaveData = modifiers.deviceSaveData;
		if (deviceSaveData != null && deviceSaveData.isEnabled && deviceSaveData.itemTypeUID != -1)
		{
			if (DeviceSlot != null)
			{
				// Only BigTurret devices are rebuilt; other device types are ignored here.
				switch (deviceSaveData.type)
				{
					case EItemType.BigTurret:
						Turret turret = ItemManager.CreateItem(deviceSaveData) as Turret;
						if (turret != null)
						{
							//Custom behavior for modifing weapons in carriage device slot
							WeaponModifierContext weaponModifierContext = new WeaponModifierContext(deviceSaveData.deviceIntSaveVariable1, deviceSaveData.deviceIntSaveVariable2);
							turret.Weapon.ApplyModifiers(weaponModifierContext);

							DeviceSlot.AddItem(turret);
							Game.itemManager.RegisterItem(turret);

							Cell cell = Grid.GetCell(deviceSaveData.position);

							if (cell != null)
							{
								cell.Occupy(turret);
								turret.Init(cell.Position, cell.ActionDirection, Grid, UID);
							}
							else
							{
								Debug.LogWarning("Can't adjust device position");
							}
						}
						else
						{
							Debug.LogError("Failed create BigTurret device");
						}
						break;
				}
			}
			else
			{
				Debug.LogError(Name + " Carriage modifiers contain device save data but carriage don't contain device slot");
			}
		}

		if (modifiers.tenderData != null)
		{
			if (Tender != null)
			{
				Tender.ApplyModifiers(modifiers.tenderData);
			}
		}

		if (HealZone != null)
		{
			HealZone.ApplyModifiers(modifiers.healZoneData);
		}

		if (modifiers.fixPointData != null)
		{
			// Saved fix points are placed straight into their saved cells, with no search for free
			// cells.
			foreach (CellPositionContext cellposition in modifiers.fixPointData)
			{
				SpawnFixPointInternal(Grid[cellposition.col, cellposition.row]);
			}
		}

		// Then the count is topped up for current HP, with carriage-local zero as the contact
		// point, and trimmed back down by CheckFixPoints.
		SpawnFixPointsIfNeeded(Position);
		CheckFixPoints();
		// The rebuilt breakage object is shared with the engine.
		Breakage = CarriageBreakage.Factory.Create(this, modifiers.breakageList);
		if (Engine != null)
		{
			Engine.SetBreakage(Breakage);
		}
	}

	#region Upgrade
	/// <summary>
	/// Each upgrade is created only when its bit is set in upgradeMask. Handlers are subscribed
	/// before InitWithContext, so any value update raised during initialisation already reaches the
	/// target part.
	/// </summary>
	private void InitUpgrades(CarriageUpgadesContext upgadesContext)
	{
		enumeratedUpgrades = new List<ICarriageUpgrade>();
		if ((upgadesContext.upgradeMask & ECarriageUpgrade.Armor) != 0)
		{
			armorUpgrade = new CarriageArmorUpgrade(this);
			armorUpgrade.OnUpdateValues += InvalidateMass;
			armorUpgrade.InitWithContext(upgadesContext.armorUpgradeContext);
			enumeratedUpgrades.Add(armorUpgrade);
		}

		if ((upgadesContext.upgradeMask & ECarriageUpgrade.Durability) != 0)
		{
			durabilityUpgrade = new CarriageDurabilityUpgrade(this);
			durabilityUpgrade.InitWithContext(upgadesContext.durabilityUpgradeContext);
			enumeratedUpgrades.Add(durabilityUpgrade);
		}

		if ((upgadesContext.upgradeMask & ECarriageUpgrade.FireProtect) != 0)
		{
			fireProtection = new CarriageFireProtectionUpgrade(this);
			fireProtection.InitWithContext(upgadesContext.fireProtectionUpgradeContext);
			enumeratedUpgrades.Add(fireProtection);
		}

		if ((upgadesContext.upgradeMask & ECarriageUpgrade.Cargo) != 0)
		{
			// All cargo cells are locked first, and the cargo upgrade then drives their state
			// through Grid.UpdateCargoCellState.
			foreach (Cell cell in Grid.Cells)
			{
				if ((cell.cellType & ECellType.Cargo) != 0)
				{
					cell.isCargoCellUnlocked = false;
				}
			}

			cargoUpgrade = new CarriageCargoUpgrade(this);
			cargoUpgrade.OnUpdateValues += Grid.UpdateCargoCellState;
			cargoUpgrade.InitWithContext(upgadesContext.cargoUpgradeContext);
			enumeratedUpgrades.Add(cargoUpgrade);
		}

		if ((upgadesContext.upgradeMask & ECarriageUpgrade.Smuggle) != 0)
		{
			smuggleUpgrade = new CarriageSmuggleUpgrade(this);
			smuggleUpgrade.InitWithContext(upgadesContext.smuggleUpgradeContext);
			enumeratedUpgrades.Add(smuggleUpgrade);
		}

		if ((upgadesContext.upgradeMask & ECarriageUpgrade.PassengerClass) != 0)
		{
			passengerCarriageClassUpgrade = new PassengerCarriageClassUpgrade(this);
			passengerCarriageClassUpgrade.InitWithContext(upgadesContext.passengerCarriageClassUpgradeContext);
			enumeratedUpgrades.Add(passengerCarriageClassUpgrade);
		}

		// Both hospital upgrades need a heal zone, and they are created together.
		if ((upgadesContext.upgradeMask & ECarriageUpgrade.Hospital) != 0 && HealZone != null)
		{
			hospitalUpgrade = new CarriageHospitalUpgrade(this);
			hospitalUpgrade.OnUpdateValue += HealZone.SetHealAmountBonus;
			hospitalUpgrade.InitWithContext(upgadesContext.hospitalUpgradeContext);
			enumeratedUpgrades.Add(hospitalUpgrade);

			hospitalMedKitUpgrade = new CarriageHospitalMedKitUpgrade(this);
			hospitalMedKitUpgrade.OnUpdateValue += HealZone.SetMedKitBonus;
			hospitalMedKitUpgrade.InitWithContext(upgadesContext.hospitalMedKitUpgradeContext);
			enumeratedUpgrades.Add(hospitalMedKitUpgrade);
		}

		// Engine upgrades are skipped on a carriage without an engine, even when their bits are
		// set.
		if (Engine != null)
		{
			if ((upgadesContext.upgradeMask & ECarriageUpgrade.EnginePower) != 0)
			{
				enginePowerUpgrade = new EnginePowerUpgrade(this);
				enginePowerUpgrade.OnUpdateValues += Engine.SetPowerBonus;
				enginePowerUpgrade.InitWithContext(upgadesContext.enginePowerUpgradeContext);
				enumeratedUpgrades.Add(enginePowerUpgrade);
			}

			if ((upgadesContext.upgradeMask & ECarriageUpgrade.EngineConsumption) != 0)
			{
				engineConsumptionUpgrade = new EngineConsumptionUpgrade(this);
				engineConsumptionUpgrade.OnUpdateValues += Engine.SetConsumptionBonus;
				engineConsumptionUpgrade.InitWithContext(upgadesContext.engineConsumptionUpgradeContext);
				enumeratedUpgrades.Add(engineConsumptionUpgrade);
			}

			if ((upgadesContext.upgradeMask & ECarriageUpgrade.EngineBooster) != 0)
			{
				engineBoosterUpgrade = new EngineBoosterUpgrade(this);
				engineBoosterUpgrade.OnUpdateValues += Engine.Faf.SetActiveDurationBonus;
				engineBoosterUpgrade.InitWithContext(upgadesContext.engineBoosterUpgradeContext);
				enumeratedUpgrades.Add(engineBoosterUpgrade);
			}
		}

		if ((upgadesContext.upgradeMask & ECarriageUpgrade.TenderSize) != 0 && Tender != null)
		{
			tenderUpgrade = new TenderUpgrade(this);
			tenderUpgrade.OnUpadeValue += Tender.SetTenderBonus;
			tenderUpgrade.InitWithContext(upgadesContext.tenderUpgradeContext);
			enumeratedUpgrades.Add(tenderUpgrade);
		}
	}

	private void ApplyCarriageUpgrades(CarriageUpgradesSaveData saveData)
	{
		// A null save leaves every upgrade at the level set during InitWithContext.
		if (saveData != null)
		{
			if (armorUpgrade != null)
			{
				armorUpgrade.SetLevel(saveData.carriageArmorUpgradeLevel);
			}

			if (durabilityUpgrade != null)
			{
				durabilityUpgrade.SetLevel(saveData.carriageDurabilityUpgradeLevel);
			}

			if (fireProtection != null)
			{
				fireProtection.SetLevel(saveData.carriageFireProtectionUpgradeLevel);
			}

			if (cargoUpgrade != null)
			{
				cargoUpgrade.SetLevel(saveData.carriageCargoUpgradeLevel);
			}

			if (smuggleUpgrade != null)
			{
				smuggleUpgrade.SetLevel(saveData.carriageSmuggleUpgradeLevel);
			}

			if (passengerCarriageClassUpgrade != null)
			{
				passengerCarriageClassUpgrade.SetLevel(saveData.passengerCarriageClassUpgradeLevel);
			}

			if (hospitalUpgrade != null)
			{
				hospitalUpgrade.SetLevel(saveData.carriageHospitalUpgradeLevel);
			}

			if (hospitalMedKitUpgrade != null)
			{
				hospitalMedKitUpgrade.SetLevel(saveData.carriageHospitalMedKitUpgradeLevel);
			}

			if (enginePowerUpgrade != null)
			{
				enginePowerUpgrade.SetLevel(saveData.enginePowerUpgradeLevel);
			}

			if (tenderUpgrade != null)
			{
				tenderUpgrade.SetLevel(saveData.tenderUpgradeLevel);
			}

			if (engineConsumptionUpgrade != null)
			{
				engineConsumptionUpgrade.SetLevel(saveData.engineConsumptionUpgradeLevel);
			}

			if (engineBoosterUpgrade != null)
			{
				engineBoosterUpgrade.SetLevel(saveData.engineBoosterUpgradeLevel);
			}
		}
	}

	/// <summary>
	/// Unsubscribes the handlers bound in InitUpgrades. The delegates are rebuilt from Grid,
	/// Engine, Tender and HealZone, so this must run while those still exist, which is why Destroy
	/// calls it before clearing them.
	/// </summary>
	public void DisposeUpgrades()
	{
		if (armorUpgrade != null)
		{
			armorUpgrade.OnUpdateValues -= InvalidateMass;
		}

		if (cargoUpgrade != null)
		{
			cargoUpgrade.OnUpdateValues -= Grid.UpdateCargoCellState;
		}

		if (Engine != null)
		{
			if (engineBoosterUpgrade != null)
			{
				engineBoosterUpgrade.OnUpdateValues -= Engine.Faf.SetActiveDurationBonus;
			}

			if (enginePowerUpgrade != null)
			{
				enginePowerUpgrade.OnUpdateValues -= Engine.SetPowerBonus;
			}

			if (engineConsumptionUpgrade != null)
			{
				engineConsumptionUpgrade.OnUpdateValues -= Engine.SetConsumptionBonus;
			}
		}

		if (tenderUpgrade != null && Tender != null)
		{
			tenderUpgrade.OnUpadeValue -= Tender.SetTenderBonus;
		}

		if (HealZone != null)
		{
			if (hospitalUpgrade != null)
			{
				hospitalUpgrade.OnUpdateValue -= HealZone.SetHealAmountBonus;
			}

			if (hospitalMedKitUpgrade != null)
			{
				hospitalMedKitUpgrade.OnUpdateValue -= HealZone.SetMedKitBonus;
			}
		}
	}
	#endregion Upgrade

	public void UpdateFixPointState(Cell cell, int radius = 1)
	{
		List<Cell> area = CellArea(cell, radius);
		if (area == null)
			return;
		// The area is copied because HasFireAround below refills the shared CellArea buffer.
		List<Cell> cells = new List<Cell>(area);
		for (int i = 0; i < cells.Count; i++)
		{
			Cell c = cells[i];
			if (c.IsOccupiedByFixPoint())
			{
				FixPoint fixPoint = Singleton<FixManager>.instance.GetById(c.FixPointId);
				if (fixPoint == null)
					return;
				// A fix point beside fire is disabled, and one with no fire around it is
				// re-enabled.
				fixPoint.PrimaryState = HasFireAround(c) ? BaseState.Factory.Disabled : BaseState.Factory.Enabled;
			}
		}
	}

	public override void Update(float dTime)
	{
		// With ParentId -1 only speed decays, by AccelerationBase per second, clamped to [0,
		// provider speed]: 10 with acceleration 2 over 0.5 s becomes 9.
		if (ParentId == -1)
		{
			if (SpeedProvider != null)
			{
				Speed = Speed - SpeedProvider.AccelerationBase * dTime;
				Speed = Mathf.Clamp(Speed, 0f, SpeedProvider.Speed);
			}
		}
		else
		{
			if (Engine != null)
			{
				Engine.Update(dTime);
			}

			if (HealZone != null)
			{
				HealZone.Update(dTime);
			}

			if (TurretSlots != null)
			{
				for (int i = 0; i < TurretSlots.Length; ++i)
				{
					IManageableItem turret = TurretSlots[i].Current as IManageableItem;

					if (turret != null)
					{
						turret.Update(dTime);
					}
				}
			}

			if (DeviceSlot != null && DeviceSlot.Current != null)
			{
				IManageableItem turret = DeviceSlot.Current as IManageableItem;

				if (turret != null)
				{
					turret.Update(dTime);
				}
			}

			if (SpeedProvider != null)
			{
				Speed = SpeedProvider.Speed;
				// Deceleration is computed only under handle braking: going from 12 to 11.4 over
				// 0.1 s gives 6.
				Deceleration = Train.userTrain.IsHandleBraking ? (_prevSpeed - Speed) / dTime : 0;
				PrimaryState = Speed > 0 ? BaseState.Factory.CarriageRoll : BaseState.Factory.CarriageStop;
			}
		}

		// Includes dTime, so this is the per-frame displacement scaled by MovingForce rather than
		// a per-second velocity.
		Velocity = Direction * Speed * dTime * MovingForce;
		_prevSpeed = Speed;

		ApplyBoilerDamageByFaf(dTime);
	}

	private void ApplyBoilerDamageByFaf(float dTime)
	{
		// Only an engine carriage with a boiler takes booster damage, and only while the booster
		// is active.
		if (Boiler == null || Engine == null || !Engine.Faf.IsActive)
		{
			return;
		}

		// Damage scales with frame time: 500 × 0.02 × 0.5 s = 5.
		float damage = Boiler.BaseHp * SpecialModifiersTrain.Context.fafBoilerDamage * dTime;
		Boiler.AcceptDamage(damage, false);
	}

	public void DisposeFire(Fire fire)
	{
		// Frees the fire's cell and re-enables nearby fix points that no longer have fire next to
		// them.
		Cell cell = GetCellForPos(fire.Position);

		if (cell != null)
		{
			cell.Release(fire);
			UpdateFixPointState(cell);
		}
	}

	/// <summary>
	/// HP is capped at BaseHp and the overflow is returned: Hp 180, BaseHp 200 and a 50-point fix
	/// give Hp 200 and a return of 30. Surplus fix points are then trimmed.
	/// </summary>
	public float AcceptFix(float hp, IExperienceReceiver dealer = null)
	{
		float maxHp = BaseHp;
		float newHp = Hp + hp;

		float extraHp = newHp;
		if (newHp > maxHp)
		{
			extraHp = maxHp;
		}

		Hp = extraHp;
		CheckFixPoints();

		return newHp - extraHp;
	}

	public int FixPointCountForHP(float hp, bool onDamage)
	{
		// In repair mode, full HP needs no points and 0.25 is taken off the HP ratio, so points
		// linger. With 3 max points at 60% HP, damage gives floor(4 - 2.4) = 1 but repair gives
		// floor(4 - 1.4) = 2.
		float forecastHp = hp / BaseHp;
		if (onDamage == false)
		{
			if (forecastHp >= 1)
			{
				return 0;
			}
			forecastHp -= 0.25f;
		}
		forecastHp = Mathf.Clamp01(forecastHp);
		int retval = Mathf.FloorToInt((MaxFixPointCountInCarriage + 1) - ((MaxFixPointCountInCarriage + 1) * forecastHp));
		return retval;
	}

	public void AcceptDamage(float damage, bool isCritical = false, Vector3 contactPoint = default(Vector3), ExpReceiver expReceiver = null)
	{
		if (CanAcceptDamage && Game.AllowAcceptDamage)
		{
			// Negative damage, or HP already below zero, skips the subtraction, though the value
			// still goes through the setter.
			IsCriticalDamage = isCritical;
			float hp = Hp;
			if (damage > 0 && hp >= 0)
			{
				hp = hp - damage;
				if (hp <= 0)
				{
					// A lethal hit sets 0 and returns, so the setter's death handling runs and no
					// fix points spawn.
					Hp = 0;
					return;
				}
			}
			Hp = hp;

			SpawnFixPointsIfNeeded(contactPoint);
		}
	}

	public void Evade()
	{
	}

	public List<IFlammable> GetFlammableObjects(Vector3 contactPoint)
	{
		List<IFlammable> flammableObjects = new List<IFlammable>();

		// The floor always comes first, followed by characters and then flammable items in the 3×3
		// area around the contact cell.
		List<Character> characters = GetCharactersFromNearestCells(contactPoint);
		flammableObjects.Add(Floor);
		for (int i = 0; i < characters.Count; i++)
		{
			flammableObjects.Add(characters[i]);
		}

		List<IFlammable> items = GetItemsFromNearestCells(contactPoint);
		for (int i = 0; i < items.Count; i++)
		{
			flammableObjects.Add(items[i]);
		}

		return flammableObjects;
	}

	public void ResetState()
	{
	}

	private List<Character> GetCharactersFromNearestCells(Vector3 localPosition)
	{
		List<Character> characters = new List<Character>();
		// This iterates CellArea's shared buffer directly, which is valid only while nothing in
		// the loop calls CellArea again.
		List<Cell> cells = CellArea(GetCellForPos(localPosition));
		for (int i = 0, count = cells.Count; i < count; ++i)
		{
			Cell cell = cells[i];
			if (cell.IsOccupiedByCharacter())
			{
				characters.Add(Singleton<CharacterManager>.instance.GetById(cell.CharacterId));
			}
		}

		return characters;
	}

	private List<IFlammable> GetItemsFromNearestCells(Vector3 localPosition)
	{
		List<IFlammable> items = new List<IFlammable>();
		List<Cell> cells = CellArea(GetCellForPos(localPosition));
		for (int i = 0, count = cells.Count; i < count; ++i)
		{
			Cell cell = cells[i];
			if (cell.IsOccupiedByItem())
			{
				IFlammable item = Game.itemManager.ItemById(cell.ItemId) as IFlammable;
				if (item != null)
				{
					items.Add(item);
				}
			}
		}

		return items;
	}

	public void ApplyMovement(ref Vector3 direction, ref Vector3 offset, bool init = false)
	{
		// Direction is applied first, so rotation adjustments pivot around the old position; the
		// railroad position then moves the carriage, keeping its current height.
		Direction = direction;
		Vector3 prevPosition = Position;
		Vector3 newPosition = Data.RailroadPosition;

		newPosition.y = prevPosition.y;

		Position = newPosition;
	}

	public void UpdateMileage(float distanceMeters)
	{
		Mileage += distanceMeters;
	}

	public float Mileage
	{
		get;
		private set;
	}

	public float MaxMileage
	{
		get;
		private set;
	}

	public float Mileage01
	{
		get
		{
			// Zero MaxMileage counts as fully worn (1).
			return MathHelper.IsZero(MaxMileage) ? 1 : Mathf.Clamp01(Mileage / MaxMileage);
		}
	}

	public float MileageRate01
	{
		get
		{
			if (MathHelper.IsZero(MaxMileage) || MaxMileage < Mileage)
			{
				return 1f;
			}

			return Mathf.Clamp01(Mileage / MaxMileage);
		}
	}

	public CarriageBreakage Breakage
	{
		get;
		private set;
	}

	/// <summary>
	/// Returns the square of cells around the centre, clamped to the grid, in column-major order.
	/// For column 0, row 2, radius 1 on a 10×4 grid that is columns 0–1 and rows 1–3, six cells.
	/// The result is the shared buffer.
	/// </summary>
	public System.Collections.Generic.List<Cell> CellArea(Cell inCenter, int inRadius = 1)
	{
		CellAreaListBuffer.Clear();
		int colMin = Mathf.Max(inCenter.column - inRadius, 0);
		int colMax = Mathf.Min(inCenter.column + inRadius, Grid.ColumnCount - 1);
		int rowMin = Mathf.Max(inCenter.row - inRadius, 0);
		int rowMax = Mathf.Min(inCenter.row + inRadius, Grid.RowCount - 1);

		for (int c = colMin; c <= colMax; c++)
		{
			for (int r = rowMin; r <= rowMax; r++)
			{
				CellAreaListBuffer.Add(Grid[c, r]);
			}
		}
		return CellAreaListBuffer;
	}

	public float SqrDistanceTo(Vector3 target)
	{
		// Treats the carriage as a segment of length Length along Direction through its centre,
		// flattened to XZ; Direction is expected to be unit length.
		Vector3 dir = Direction;
		Vector3 pos = Position;
		Vector3 vp1 = pos - dir * (Length) * 0.5f;
		Vector3 vp2 = pos + dir * (Length) * 0.5f;

		return SqrDistancePointLine(new Vector2(target.x, target.z), new Vector2(vp1.x, vp1.z), new Vector2(vp2.x, vp2.z));
	}

	static float SqrDistancePointLine(Vector2 point, Vector2 lineStart, Vector2 lineEnd)
	{
		float dx = lineEnd.x - lineStart.x;
		float dy = lineEnd.y - lineStart.y;

		float lineLengthSqr = dx * dx + dy * dy;

		if (lineLengthSqr <= 0.0)
		{
			//NOTE: this shouldn't happen!
			dx = point.x - lineStart.x;
			dy = point.y - lineEnd.y;
		}
		else
		{
			// Projects the point onto the segment and clamps to its ends. For the segment
			// (0,0)–(10,0), point (4,3) gives t = 0.4 and a result of 9, while point (12,1) clamps
			// to (10,0) and gives 5.
			float t = ((point.x - lineStart.x) * dx + (point.y - lineStart.y) * dy) / lineLengthSqr;

			t = Mathf.Clamp01(t);

			//position on line closest to point
			float lx = lineStart.x + t * dx;
			float ly = lineStart.y + t * dy;

			dx = point.x - lx;
			dy = point.y - ly;
		}

		return dx * dx + dy * dy;
	}

	public bool IsInside(Vector3 inPoint)
	{
		// The world offset is rotated by the stored yaw into the carriage's local frame, then
		// tested against the box.
		Quaternion quaternionY = Quaternion.AngleAxis(_correctionAngle, Vector3.up);

		Vector3 targetPointRotated = quaternionY * (inPoint - Position);
		return boundingBox.Contains(targetPointRotated);
	}

	// return true if the ray from the position along the direction hits the carriage within the distance
	public bool Intersects(Vector3 pos, Vector3 dir, float distance, float extend = 0)
	{
		Quaternion quaternionY = Quaternion.AngleAxis(_correctionAngle, Vector3.up);

		// Both the start and a point one unit along dir are rotated into the local frame to get
		// the local ray direction.
		Vector3 start = quaternionY * (pos - Position);
		Vector3 end = quaternionY * (pos + dir.normalized - Position);
		Vector3 nDir = (end - start).normalized;
		Ray ray = new Ray(start, nDir);
		var tmp = boundingBox;
		if (MathHelper.IsNotZero(extend))
		{
			// extend widens the box along its length axis only.
			tmp.Expand(new Vector3(extend, 0, 0));
		}

		// A ray starting inside the box reports no hit.
		if (tmp.Contains(start))
		{
			return false;
		}

		float d;
		bool intersects = tmp.IntersectRay(ray, out d);
		// A hit counts only when it lies within the given distance.
		return intersects && distance >= d;
	}

	public void SetBoiler(CarriageElement boiler)
	{
		Boiler = boiler;
	}

	/// <summary>
	/// Also tears down the carried carriage's view, and clears both preloaded flags so
	/// CreateStationVC can rebuild them.
	/// </summary>
	public override void DestroyViewController()
	{
		base.DestroyViewController();

		if (ContainableCarriage != null)
		{
			ContainableCarriage.DestroyViewController();
			ContainableCarriage.preloaded = false;
		}

		preloaded = false;
	}

	public override void Destroy()
	{
		// Teardown order: grid items are removed first, then upgrades are unsubscribed while their
		// targets still exist, then managed characters, fires and fix points, then sub-parts, and
		// the grid last.
		if (Game.itemManager != null)
		{
			List<int> gridIds = Game.itemManager.ItemsByGridId(UID);
			foreach (int gridId in gridIds)
			{
				IItemable item = Game.itemManager.ItemById(gridId);
				if (item != null)
				{
					Game.itemManager.Remove(item);
				}
			}
		}

		OnEnableInteraction = null;

		DisposeUpgrades();

		Wall = null;
		Floor = null;
		Boiler = null;
		if (CarriageElementList != null)
		{
			CarriageElementList.Clear();
		}
		if (Singleton<CharacterManager>.instance != null)
		{
			List<Character> characters = Singleton<CharacterManager>.instance.RemoveForParent(Id);
			for (int i = 0, count = characters.Count; i < count; i++)
				characters[i].Destroy();
		}

		if (Singleton<FireManager>.instance != null)
		{
			List<Fire> fires = Singleton<FireManager>.instance.RemoveForParent(Id);
			for (int i = 0, count = fires.Count; i < count; i++)
				fires[i].Destroy();
		}

		if (Singleton<FixManager>.instance != null)
		{
			List<FixPoint> fixPoints = Singleton<FixManager>.instance.RemoveForParent(Id);
			for (int i = 0, count = fixPoints.Count; i < count; i++)
				fixPoints[i].Destroy();
		}

		if (HealZone != null)
		{
			HealZone.Destroy();
			HealZone = null;
		}

		if (TurretSlots != null)
		{
			for (int i = 0; i < TurretSlots.Length; ++i)
			{
				Turret turret = TurretSlots[i].Current as Turret;

				if (turret != null)
				{
					TurretSlots[i].RemoveItem(turret);
					Game.itemManager.Remove(turret);
					turret.Destroy();
				}
			}
		}

		if (DeviceSlot != null && DeviceSlot.Current != null)
		{
			IItemable itemable = DeviceSlot.Current;
			DeviceSlot.RemoveItem(itemable);
			Game.itemManager.Remove(itemable);
			itemable.Destroy();
		}

		if (Tender != null)
		{
			Tender.Destroy();
			Tender = null;
		}

		if (Engine != null)
		{
			Engine.Destroy();
			Engine = null;
		}

		if (Grid != null)
		{
			Grid.Destroy();
			Grid = null;
		}

		base.Destroy();
	}

	public override float BasePriceModifier
	{
		get
		{
			// Wear lowers price: with 0.5 per lost HP share at RelativeHp 0.6 and 0.3 per mileage
			// share at 0.5, 1 - 0.2 - 0.15 = 0.65. The result is floored at the minimum and
			// clamped to [0, 1].
			SpecialModifiersTrainContext context = SpecialModifiersTrain.Context;
			float modifier = 1f;
			modifier -= context.basePriceDependByHp * (1f - RelativeHp);
			modifier -= context.basePriceDependByMileage * Mileage01;
			modifier = Mathf.Max(modifier, context.minBasePriceModifier);
			return Mathf.Clamp01(modifier);
		}
	}

	public string StationToolTip
	{
		get
		{
			// Rebuilt only when an HP change or InvalidateToolTip has marked it dirty; breakage
			// changes need an explicit InvalidateToolTip.
			if (_isToolTipDirty)
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine(Name.Localize(ELCategory.Name));

				// HP is rounded up and coloured when it differs from base, so Hp 149.2 with base
				// 200 shows a red 150/200.
				int HP = (int)Mathf.Ceil(Hp);
				string strHp = "HP".Localize(ELCategory.UGUI);
				string hpNum = HP.ToString();
				if (MathHelper.AreFloatsNotEqual(HP, BaseHp))
				{
					hpNum = SystemClassExtension.SetColor(hpNum, UIHelper.clrNegativeDarkBG);
				}
				hpNum = hpNum + "/" + BaseHp;

				sb.Append(strHp + " " + hpNum);

				if (Hp < BaseHp || (Breakage != null && Breakage.BreakageList.Count > 0))
				{
					if (Game.IsStation)
					{
						CarriageRepairService service = Station.Instance.CurrentTown.CarriageRepairService;
						if (service != null)
						{
							sb.AppendLine();
							sb.Append(service.GetRepairTime(this));
						}
					}
				}

				if (Breakage != null && Breakage.BreakageList.Count > 0)
				{
					for (int i = 0, count = Breakage.BreakageList.Count; i < count; ++i)
					{
						int breakageIndex = Breakage.BreakageList[i];
						
						// The breakage index points into the context list for locomotives or for
						// ordinary carriages, chosen by IsLocomotive.
						CarriageBreakageContext breakageContext = CarriageBreakage.GetBreakageContextList(IsLocomotive)[breakageIndex];

						sb.AppendLine();

						sb.Append((breakageContext.Name.Localize(ELCategory.GameLogic) + breakageContext.Description.Localize(ELCategory.GameLogic)).SetColor(UIHelper.clrNegativeDarkBG));
					}
				}

				if (Breakage != null)
				{
					sb.AppendLine();
					sb.Append("Carriage_state".Localize(ELCategory.Tooltip) + ": " + NUCarriageDialog.CarriageConditionToString(Breakage.CarriageCondition));
				}

				_isToolTipDirty = false;
				_stationTooltip = sb.ToString();
			}

			return _stationTooltip;
		}
	}

	public void InvalidateToolTip()
	{
		_isToolTipDirty = true;
	}

	public override EDiscountMask DiscountMask
	{
		get
		{
			return EDiscountMask.TraderSkill | EDiscountMask.Amortization;
		}
	}

	public bool CharacterCanBeAssigned()
	{
		int counter = 0;
		// Without a CharacterManager the count comes from team persons whose train place points at
		// this UID; otherwise it counts live characters assigned to the UID. Assignment is allowed
		// while the count is below MaxCrewCount.
		if (Singleton<CharacterManager>.instance == null)
		{
			List<Person> pool = Game.personPool.Team();
			foreach (Person person in pool)
			{
				var tPlace = person.TrainPlace();
				if (tPlace != null && tPlace.assignedCarriageUID == UID)
				{
					counter++;
				}
			}

			return counter < MaxCrewCount;
		}

		List<Character> characters = Singleton<CharacterManager>.instance.Entities();
		foreach (Character c in characters)
		{
			if (c != null && c.AssignedCarriageUID == UID)
			{
				counter++;
			}
		}

		return counter < MaxCrewCount;
	}

	public string CarriageUpgradeUIUri { get; private set; }

	public bool CanBeDragged { get; set; }
	public bool IsDragging { get; set; }
	public int LastCarriageIndex { get; set; }

	public bool IsOwnedByPlayer
	{
		get
		{
			return this._isOwnedByPlayer;
		}
		set
		{
			// Ownership is passed on to the carried carriage as well.
			this._isOwnedByPlayer = value;

			if (ContainableCarriage != null)
			{
				ContainableCarriage.IsOwnedByPlayer = value;
			}
		}
	}
	public OnSetInteractionDelegate OnEnableInteraction { get; set; }

	public void EnableInteraction(bool value, bool carryMode = false)
	{
		if (OnEnableInteraction != null)
		{
			OnEnableInteraction(value, carryMode);
		}
	}

	#region Nested type: class
	/// <summary>
	/// Builds carriage models and, at stations, their view and controller pairs.
	/// </summary>
	public class Factory : BaseFactory<Carriage, CarriageView, CarriageController, CarriageContext, CarriageHolder, Carriage.Factory>
	{
		protected override Carriage InternalCreateModel(CarriageContext context, ItemSaveData saveData)
		{
			Carriage model = new Carriage();
			model = model.InitWithContextMain(context);

			// The save data takes the new model's Id before its quality is applied.
			saveData.id = model.Id;

			model.ApplyModifiers(saveData);

			return (model);
		}

		protected override Carriage InternalCreateModel(CarriageContext context)
		{
			Carriage model = new Carriage();
			model = model.InitWithContextMain(context);

			return (model);
		}

		public bool CreateStationVC(Carriage carriage, out StationCarriageView view, out StationCarriageController controller, Carriage parent = null)
		{
			view = CreateStationCarriageView(carriage);
			controller = new StationCarriageController();
			controller.InitWithModel(carriage, view, view.gameObject);

			if (parent != null)
			{
				view.SetParent(parent);
			}

			// The controller is subscribed to interaction changes; Destroy clears
			// OnEnableInteraction.
			carriage.OnEnableInteraction += controller.OnEnableInteraction;
			return (true);
		}

		/// <summary>
		/// Loads the carriage prefab by ContextUri, reads its context, instantiates the view prefab
		/// under a new object named after the carriage, and swaps CarriageView for
		/// StationCarriageView. Returns null if any load or instantiation fails.
		/// </summary>
		private StationCarriageView CreateStationCarriageView(Carriage carriage)
		{
			StationCarriageView view = null;
			GameObject prefab = Preloader.LoadGameObject(carriage.ContextUri);
			if (prefab != null)
			{
				CarriageContext context = prefab.GetComponent<CarriageHolder>().Context;

				GameObject viewPrefab = Preloader.LoadGameObject(context.GetViewURI());
				if (viewPrefab != null)
				{
					GameObject viewGo = GameObject.Instantiate(viewPrefab);
					if (viewGo != null)
					{
						string parentName = carriage.Name;
						GameObject parentGo = new GameObject(parentName);

						viewGo.transform.parent = parentGo.transform;
						parentGo.SetActive(true);

						CarriageView lastView = viewGo.GetComponent<CarriageView>();
						if (lastView != null)
						{
							// Unity's Destroy removes the component at the end of the frame, so
							// both view components exist briefly.
							GameObject.Destroy(lastView);
						}

						view = viewGo.AddComponent<StationCarriageView>();
						var collider = view.GetComponentsInChildren<Collider>(true);
						foreach (var c in collider)
						{
							// The whole GameObject holding each collider is deactivated, not just
							// the collider.
							c.transform.gameObject.SetActive(false);
						}
						var renderers = view.GetComponentsInChildren<MeshRenderer>(true);
						foreach (var r in renderers)
						{
							r.enabled = true;
						}
						view.InitView(carriage, context);
					}
				}
			}

			return (view);
		}

		public bool CreateStationVC(Carriage model, Carriage parent = null)
		{
			// preloaded ensures only one station view per model until DestroyViewController resets
			// the flag.
			if (!model.preloaded)
			{
				model.preloaded = true;

				StationCarriageView stationView;
				StationCarriageController stationController;
				return CreateStationVC(model, out stationView, out stationController, parent);
			}

			return (false);
		}
	}
	#endregion Nested type: Factory
}
