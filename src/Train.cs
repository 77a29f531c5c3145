/*
 * Models one train as an ordered list of carriages, where index 0 is the head and each joint i
 * couples carriage i to carriage i + 1. The factory builds the train from a saved context in a
 * fixed order: locomotive, then tender, then the other carriages. Each step goes through
 * AddCarriage, which appends the carriage and rebuilds every joint. During play, Update drives
 * Movement, adds up distance and mileage, and damages every carriage when the locomotive's segment
 * speed limit is exceeded. Aggregate properties sum values over the carriages. Search, spawn and
 * path methods scan carriage grids and joints for cells. Station editing (AddCarriageAtPosition,
 * RemoveCarriage, PrepareInsert) lays carriages out right to left from PositionOnStation through
 * ModelInterpolator and leaves the joints untouched.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class Train : TypedModel<TrainContext, Train>, ISpeedProvider, IRailroadMovableObjectsContainable {

	#region members
	/// <summary>
	/// The default carriageIndex of the main SpawnCharacter overload, where it means "search for a
	/// carriage". RemoveCarriage also writes it into a carriage's ParentId.
	/// </summary>
	public const int InvalidCarriage = -1;
	public enum ECarriageAlignType { Fixed }

    /// <summary>
    /// Order matters: UpdateJoints, DetachCarriage and BuildPath all assume that the joint at index
    /// i links carriages i and i + 1.
    /// </summary>
    private readonly List<Carriage> _carriages = new List<Carriage>();
	private readonly List<CarriageJoint> _joints = new List<CarriageJoint>();
	/// <summary>
	/// Assign it only through Locomotive, whose setter also hands the engine, or null, to Movement.
	/// </summary>
	private Carriage _locomotive;
	/// <summary>
	/// Placement cursor for AddCarriage, kept in grid cells. Only AddCarriage changes it, and only
	/// by moving it down.
	/// </summary>
	private float _farXPoint;
    
    /// <summary>
    /// Overwritten by the factory each time a train is built. The static GetDaysInTheWay reads it,
    /// so a train must have been built before that call.
    /// </summary>
    public static Train userTrain;
	public float time;
    public float wmCoalConsumptionRate;

    private bool _isFullBrake;
	private bool _isHandleBraking;
	private bool _isBrakingByObstacle;
	/// <summary>
	/// Mass returns the cached _mass only while this flag is true. InvalidateMass clears it.
	/// </summary>
	private bool _isMassValid;

	/// <summary>
	/// Holds the engine's ExpectedPower from the moment obstacle braking starts, so the power can
	/// be restored when the braking ends.
	/// </summary>
	private float _powerExpectedbeforeCollision;
	private float _jointOffset;
	private float _mass;
	private float _passedDistance;

	#endregion

	/// <summary>
	/// Movement must exist before anything sets Locomotive, because that setter calls
	/// Movement.SetEngine.
	/// </summary>
	public Train() {
		Movement = new TrainMovement();
		BreakageManager = new CarriageBreakageManager(this);
        IsBoilerBroken = false;
        BrokenWheelDamage = 0f;
    }

	public TrainMovement Movement { get; private set; }
	public CarriageBreakageManager BreakageManager { get; private set; }
	public List<Carriage> Carriages { get { return _carriages; } }
	public float DistanceFromStart { get; private set; }
	public float MilesFromStart { get { return DistanceFromStart * MathHelper.CnvMeterToMile; } }
	/// <summary>
	/// Adds Speed * dt each frame without the MovingForce factor, whereas DistanceFromStart is
	/// scaled by it.
	/// </summary>
	public float MileageMeters { get; private set; }
	public float MileageMiles { get { return MileageMeters * MathHelper.CnvMeterToMile; } }

	/// <summary>
	/// The indexer and Count make up the container interface. A bad i throws, as List indexing
	/// does.
	/// </summary>
	public IRailroadMovable this[int i] { get { return _carriages[i]; } }
	public int Count { get { return _carriages.Count; } }
	public float ObjectGap { get; set; }

	public void OnInitAccomplished() {
	}

	/// <summary>
	/// Returns the train to a stopped, unassigned state. Every carriage ends up at the same point,
	/// x = 0 and z = 0 at the default train height, facing the default railroad direction.
	/// </summary>
	public void ResetMoveables() {
		Driver = null;
		Movement.IsRearMoving = false;
		Movement.Speed = 0;
		SetOffsetPosition(0);
		if (Locomotive != null) {
		    Locomotive.Engine.Reset();
		}
		MileageMeters = 0.0f;

		for (int i = 0; i < _carriages.Count; ++i) {
		    _carriages[i].ResetMoveable();
            _carriages[i].Position = new Vector3(0, SpecialModifiersTrain.Context.trainDefaultY, 0);
			_carriages[i].Direction = DefaultConstants.RailroadDirection;
		}
	}

	public float AccelerationBase { get; private set; }
	public float Braking { get; private set; }
	public float BrokenWheelDamage { get; private set; }
    public bool IsBoilerBroken { get; private set; }

	public Carriage TenderCarriage { get; set; }

	/// <summary>
	/// The setter keeps Movement's engine in step: assigning null detaches the engine from
	/// Movement.
	/// </summary>
	public Carriage Locomotive {
		get { return _locomotive; }
		set {
			_locomotive = value;
			Movement.SetEngine(_locomotive != null ? _locomotive.Engine : null);
		}
	}
	
	public Character Driver { get; set; }
	
	/// <summary>
	/// Starts at 1 and subtracts each carriage's ContrabandDetection. Pure tenders (a Tender with
	/// no Engine) are skipped. The result is clamped between the economy minimum and 1. Example:
	/// carriages with 0.2 and 0.3 give 0.5, as long as the minimum is lower than that.
	/// </summary>
	public float ContrabandDetectionRate {
		get {
			float value = 1.0f;
			foreach (var carriage in _carriages) {
				if (carriage.Tender != null && carriage.Engine == null) {
					continue;
				}
				value -= carriage.ContrabandDetection;
			}
			value = Mathf.Clamp(value, SpecialModifiersEconomy.Context.minContrabandRate, 1.0f);
			return value;
		}
		
	}

	public Carriage LastCarriage { get { return (_carriages.Count > 0) ? _carriages[_carriages.Count - 1] : null; } }

	public int CarriagesCount { 
		get { return _carriages.Count; }
	}

	/// <summary>
	/// Moves both counters together, so mileage and distance from start agree after a teleport or
	/// reset.
	/// </summary>
	public void SetOffsetPosition(float pos) {
		MileageMeters = pos;
		DistanceFromStart = pos;
	}

    /// <summary>
    /// Gives the engine a fixed power of 0.6 before forcing the speed, so the engine does not stay
    /// at its old power while the train runs at the new speed.
    /// </summary>
    public void SetInstantaneousSpeed(float speed) {
        if (Locomotive != null) {
            Locomotive.Engine.SetInstantaneousPower(0.6f);
        }
        Movement.SetInstantaneousSpeed(speed);
    }

	public int JointsCount { get { return _joints.Count; } }

	/// <summary>
	/// When set to true, it remembers the engine's expected power and then brakes. When set to
	/// false, it resets coal transfer and expected power, and clears _isFullBrake directly (not
	/// through IsFullBrake, which would cut power). It then restores the saved power as a fraction
	/// of MaxPower: 300 saved with MaxPower 600 gives SetPower(0.5). Without an engine, only the
	/// flag changes.
	/// </summary>
	public bool IsBrakingByObstacle {
		get { return _isBrakingByObstacle; }
		set {
			_isBrakingByObstacle = value;
			var engine = (Locomotive != null) ? Locomotive.Engine : null;
			if (engine != null) {
				if (_isBrakingByObstacle) {
					_powerExpectedbeforeCollision = engine.ExpectedPower;
					SetBraking();
				} else {
					engine.CoalTransferTime = engine.MaxCoalTransferTime;
					engine.ExpectedPower = 0.0f;
					_isFullBrake = false;
					engine.SetPower(_powerExpectedbeforeCollision / engine.MaxPower);
				}
			}
		}
	}

	/// <summary>
	/// Setting true cuts power and applies the brake. Setting false only clears the flag and does
	/// not restore power.
	/// </summary>
	public bool IsFullBrake {
		get { return _isFullBrake; }
		set {
			_isFullBrake = value;
			if (_isFullBrake) {
				SetPower(0.0f);
				SetBraking();
			}
		}
	}

	/// <summary>
	/// Order: cut power, set IsFullBrake (which cuts power again and brakes when true), then store
	/// the flag and switch the engine's primary state between handle braking and regular.
	/// </summary>
	public bool IsHandleBraking {
		get { return _isHandleBraking; }
		set {
			if (value) SetPower(0);
			IsFullBrake = value;
			_isHandleBraking = value;
			if (Locomotive != null && Locomotive.Engine != null) {
				var engine = Locomotive.Engine;
				engine.PrimaryState = value ? BaseState.Factory.TrainEngineHandleBraking : BaseState.Factory.TrainEngineRegular;
			}
		}
	}

	public float Speed { get { return Movement.Speed; } }

    /// <summary>
    /// Adds one unit per joint to the carriage lengths. Example: carriages of 10, 8 and 8 have 2
    /// joints, giving 28.
    /// </summary>
    public float Length {
        get {
            float value = 0.0f;
            for (int i = 0; i < _carriages.Count; ++i) {
                value += _carriages[i].Length;
            }
            return value + _joints.Count; 
        }
    }
    public float DefaultLength { get; set; }

	/// <summary>
	/// Sums only the Mass of carriages with IsLocomotive set, without their coal mass.
	/// </summary>
	public float AllLocomotiveMass {
		get {
			float result = 0f;
            for (int i = 0, carriagesCount = _carriages.Count; i < carriagesCount; ++i) {
                Carriage carriage = _carriages[i];
                if (carriage.IsLocomotive) {
                    result += carriage.Mass;
                }
            }
			return result;
		}
	}

	/// <summary>
	/// Mathf.Clamp(value, 0, value) only raises negatives to 0. Example: a station limit of 500 and
	/// a mass of 620 give 0, while a mass of 300 gives 200.
	/// </summary>
	public float AvailableMass {
		get {
			float value = Movement.MaxMassLeaveStation - Mass;
			return Mathf.Clamp(value, 0.0f, value);
		}
	}

	/// <summary>
	/// The recomputed total includes each carriage's coal mass, so burning or loading coal changes
	/// it.
	/// </summary>
	public float Mass {
		get {
			if (_isMassValid) {
				return _mass;
			}

			_mass = 0f;
            for (int i = 0, carriagesCount = _carriages.Count; i < carriagesCount; ++i) {
                Carriage carriage = _carriages[i];
                _mass += carriage.Mass + carriage.CoalMass;
            }
			return _mass;
		}
	}

	public float CoalMass {
		get {
			float coalMass = 0.0f;
			foreach (var carriage in _carriages) {
				coalMass += carriage.CoalMass;
			}
			return coalMass;
		}
	}
	
	/// <summary>
	/// Capacity comes only from carriages that have a Tender, while CoalMass counts every carriage.
	/// Adding 999.999 before the int cast rounds the shortfall up to whole thousands. Example: a
	/// capacity of 5000 with 3200 held gives 2799.999 / 1000, which becomes 2. A full or overfilled
	/// train gives 0, because a cast of a value between -1 and 1 truncates to 0.
	/// </summary>
	public int CoalItemsNeeded { 
		get {
			float coalMass = CoalMass;
			float maxCoalMass = 0.0f;
			foreach (var carriage in _carriages) {
				if (carriage.Tender != null) {
					maxCoalMass += carriage.Tender.CoalMaxMass;
				}
			}
			return (int)((maxCoalMass - coalMass + 999.999) / 1000);
		}
	}

    /// <summary>
    /// The result goes negative when the item manager reports more cargo than the carriages can
    /// hold.
    /// </summary>
    public int FreeCargoSpace { get { return MaxCargoSpace - Game.itemManager.CargoInTrainQuantity; } }
	public int MaxCargoSpace {
		get {
			int value = 0;
			for (int i = 0; i < Carriages.Count; ++i) {
				value += _carriages[i].MaxCargoVolume;
			}
			return value;
		}
	}

	public int MaxPassengersCount {
		get {
			int maxPassengersCount = 0;
			for (int i = 0; i < Carriages.Count; ++i) {
				maxPassengersCount += Carriages[i].MaxPassengerSize;
			}

			return maxPassengersCount;
		}
	}

    /// <summary>
    /// Counts from the global person pool rather than from carriage grids, skipping null entries
    /// and teammates.
    /// </summary>
    public int PassengersCount {
		get {
		    int passengersCount = 0;

            List<Person> personsInTrain = Game.personPool.PersonsInTrain();
            for (int i = 0; i < personsInTrain.Count; i++) {
                var personInTrain = personsInTrain[i];
                if (personInTrain != null && !personInTrain.IsTeammate) ++passengersCount;
            }

		    return passengersCount;
		}
	}

	public int MaxCrewCount {
		get {
			int value = 0;
			for (int i = 0; i < Carriages.Count; ++i) {
				value += _carriages[i].MaxCrewCount;
			}
			return value;
		}
	}

	public int CrewCount { get { return Game.personPool.TeamInTrain().Count; } }
	/// <summary>
	/// Goes negative when more team members are in the train than the crew places.
	/// </summary>
	public int TeamVacancies { get { return (MaxCrewCount - CrewCount); } }
	public bool TrainHaveSpaceForCrew { get { return (TeamVacancies > 0) ? true : false; } }
	public bool TrainHaveSpaceForPassenger { get { return (PassengersCount < MaxPassengersCount) ? true : false; } }
	public Vector3 Velocity { get; set; }

    /// <summary>
    /// The first pass picks the first carriage with a tender. The second pass replaces it with the
    /// first other tender, in list order, holding more coal than that one, and then stops
    /// searching.
    /// </summary>
    public Tender Tender {
        get {
            Tender tender = null;

            for (int i = 0; i < _carriages.Count; i++) {
                Tender t = _carriages[i].Tender;
                if (t != null) {
                    tender = t;
                    break;
                }
            }

            for (int i = 0; i < _carriages.Count; ++i) {
                Tender t = _carriages[i].Tender;
                if (t != null && tender != null && t != tender && t.CoalMass > tender.CoalMass) {
                    tender = t;
                    break;
                }
            }

            return tender;
        }
    }

	/// <summary>
	/// Only copies scalar settings and takes a fresh Id. The factory adds the carriages after this
	/// returns.
	/// </summary>
	protected override Train InitWithContext(TrainContext context) {
		Name = context.name;
		Id = NextId;
		ObjectGap = SpecialModifiersTrain.Context.carriagesGap;
        this.wmCoalConsumptionRate = context.wmCoalConsumptionRate;

		return this;
	}

	/// <summary>
	/// The locomotive and a separate tender carriage take their modifiers only when their save data
	/// names a real item type (not -1). Every other non-null carriage without IsLocomotive uses the
	/// next context.carriageData entry in list order, so that list must have at least that many
	/// entries.
	/// </summary>
	public void ApplyModifiers(TrainContext context) {
		if (context.locomotiveData != null && context.locomotiveData.carriageSaveData != null && context.locomotiveData.carriageSaveData.itemTypeUID != -1 && Locomotive != null) {
			Locomotive.ApplyModifiers(context.locomotiveData);
		}
		if (context.tenderData != null && context.tenderData.carriageSaveData != null && context.tenderData.carriageSaveData.itemTypeUID != -1 && TenderCarriage != null && TenderCarriage != Locomotive) {
			TenderCarriage.ApplyModifiers(context.tenderData);
		}

		int index = 0;
		foreach (var carriage in _carriages) {
		    if (carriage == null || carriage.IsLocomotive) {
		        continue;
		    }
		    carriage.ApplyModifiers(context.carriageData[index]);
			++index;
		}
    }

	/// <summary>
	/// Clears this train's mass cache and the cache of every carriage.
	/// </summary>
	public void InvalidateMass() {
		_isMassValid = false;
		for (int i = 0; i < _carriages.Count; ++i) {
			_carriages[i].InvalidateMass();
		}
	}

	/// <summary>
	/// Mirrors the factory's input. The tender is written separately only when it is a different
	/// carriage from the locomotive, and carriageData is built from every carriage.
	/// </summary>
	public TrainContext GetTrainContext() {
		var context = new TrainContext();
		if (Locomotive != null) {
			context.locomotiveData = OwnershipHelper.CollectDataFromCarriage(Locomotive);
		}
		if (TenderCarriage != null && TenderCarriage != Locomotive) {
			context.tenderData = OwnershipHelper.CollectDataFromCarriage(TenderCarriage);
		}
		context.name = Name;
        context.wmCoalConsumptionRate = wmCoalConsumptionRate;
        context.carriageData = OwnershipHelper.GetCarriagesData(_carriages);
		return context;
	}

	/// <summary>
	/// The first carriage with an Engine becomes the locomotive and supplies the acceleration and
	/// braking bases. The first carriage with a Tender but no Engine becomes the tender carriage.
	/// The null checks mean later candidates are ignored.
	/// </summary>
	public void CheckInsertCarriage(Carriage carriage) {
		if (carriage.Engine != null && Locomotive == null) {
			Locomotive = carriage;
			var engine = carriage.Engine;
			AccelerationBase = engine.AccelerationBase;
			Braking = engine.Braking;
		}
		if (carriage.Tender != null && carriage.Engine == null && TenderCarriage == null) {
			TenderCarriage = carriage;
		}
	}

	/// <summary>
	/// Appends at the tail, registers the carriage with CarriageManager when one exists, and then
	/// rebuilds all joints so joint i again couples carriages i and i + 1.
	/// </summary>
	public void AddCarriage(Carriage carriage) {
		CheckInsertCarriage(carriage);
		carriage.IsOwnedByPlayer = true;
		carriage.IsConnecterToTrain = true;
		carriage.SpeedProvider = this;

	    float defaultY = SpecialModifiersTrain.Context.trainDefaultY;
		// The first carriage sits at _farXPoint, and later ones are placed to its left in negative
		// x. Both branches advance _farXPoint in cells, and later branches scale by CellSize only
		// when placing.
		if (_carriages.Count == 0) {
			carriage.Position = new Vector3(_farXPoint, defaultY, 0);
			_farXPoint -= (carriage.Length / 2) + 1;
		} else {
			// Worked example, starting with a cursor of 0: a first carriage of length 10 sits at x
			// 0 and the cursor moves to -6. A second carriage of length 8 is centred at -10 *
			// CellSize, and the cursor moves to -15.
			carriage.Position = new Vector3((_farXPoint - carriage.Length / 2) * carriage.Grid.CellSize, defaultY, 0);
			_farXPoint -= carriage.Length + 1;
		}

		_carriages.Add(carriage);
		carriage.ParentId = this.Id;
		if (Singleton<CarriageManager>.instance != null) {
			Singleton<CarriageManager>.instance.Add(carriage);
		}
		UpdateJoints();
	}

	/// <summary>
	/// Destroys every old joint and creates Count - 1 new ones from the joint context. Each new
	/// joint is owned by its head carriage. An empty or single-carriage train ends with no joints.
	/// </summary>
	public void UpdateJoints() {
		foreach (var joint in _joints) {
			joint.Destroy();
			joint.ParentId = -1;
		}
		_joints.Clear();
		for (int i = 0; i < _carriages.Count - 1; ++i) {
			var headCarriage = _carriages[i];
			var joint = CarriageJoint.Factory.Instance.CreateModelFromUri("Database/System/InteractiveObj/Context/Joint_Context");
			joint.ParentId = headCarriage.Id;
			joint.HeadCarriage = headCarriage;
			joint.TailCarriage = _carriages[i + 1];
			_joints.Add(joint);
		}
	}

	/// <summary>
	/// An index out of range throws. Use GetCarriage for a lookup that returns null instead.
	/// </summary>
	public bool DetachCarriage(int index) {
		return DetachCarriage(_carriages[index]);
	}

	public Carriage GetCarriage(int index) {
		if (index >= _carriages.Count || index < 0) return null;
		return _carriages[index];
	}

	/// <summary>
	/// Searches CarriageManager's entities registered under this train's Id, not _carriages, and
	/// matches on UID rather than Id.
	/// </summary>
	public Carriage GetCarriageByUID(int uid) {
		var carriages = Singleton<CarriageManager>.instance.Entities(this.Id);
		foreach (var carriage in carriages) {
			if (carriage.UID == uid) {
				return carriage;
			}
		}
		return null;
	}

	public CarriageJoint GetJoint(int index) {
		return _joints[index];
	}

	/// <summary>
	/// Returns the carriage right behind the given one, or null for the last carriage.
	/// </summary>
	public Carriage GetTailCarriage(Carriage carriage) {
		int index = _carriages.IndexOf(carriage);
		if (index >= _carriages.Count - 1) return null;
		return _carriages[index + 1];
	}

	/// <summary>
	/// Returns the carriage right ahead of the given one. It returns null for the head carriage and
	/// for a carriage not in the list, because IndexOf then gives -1.
	/// </summary>
	public Carriage GetHeadCarriage(Carriage carriage) {
		int index = _carriages.IndexOf(carriage);
		if (index <= 0) return null;
		return _carriages[index - 1];
	}

	/// <summary>
	/// Removes the given carriage and every carriage behind it, starting from the tail. It then
	/// drops the same number of tail joints, capped at the joint count. Example: with 5 carriages
	/// and 4 joints, detaching index 2 removes 3 carriages and 3 joints, leaving 2 and 1. Detaching
	/// index 0 removes 5 carriages, and the cap limits the joints removed to 4.
	/// </summary>
	public bool DetachCarriage(Carriage carriage) {
		if (!_carriages.Contains(carriage)) {
			Debug.Log("Attempt to remove not added carriage");
			return false;
		}

		int index = _carriages.IndexOf(carriage);
		int numToDelete = _carriages.Count - index;
		for (int i = 0; i < numToDelete; ++i) {
			var last = _carriages[_carriages.Count - 1];
			if (numToDelete > 0) {
				// Clears click state, and deselects the selected actor if its model sits on the
				// carriage about to be removed.
				if (ClickVisitorHolder.CurrentClickVisitor != null) {
					ClickVisitorHolder.CurrentClickVisitor.Reset(true);
				};
				if (SelectionVisitorHolder.CurrentSelectionVisitor.Actor != null && SelectionVisitorHolder.CurrentSelectionVisitor.Actor.Model.ParentId == last.Id) {
					SelectionVisitorHolder.CurrentSelectionVisitor.Deselect(false);
				}
			}
			// A detached carriage keeps the train's current speed.
			last.Speed = this.Speed;
			last.DisconnectFromTrain();
			last.ParentId = -1;
			_carriages.RemoveAt(_carriages.Count - 1);
			if (Game.IsAction && BaseGameScene<ActionSceneController>.instance != null) {
				BaseGameScene<ActionSceneController>.instance.statistics.OnCarriageKilled(last);
			}
		}
        if (numToDelete > _joints.Count) {
            numToDelete = _joints.Count;
        }
		for (int i = 0; i < numToDelete; ++i) {
			var joint = _joints[_joints.Count - 1];
			joint.Destroy();
			joint.ParentId = -1;
			_joints.RemoveAt(_joints.Count - 1);
		}

		// Only the carriage passed in is checked for an engine. Losing it clears Locomotive, which
		// also detaches the engine from Movement, and puts the train into the Death state.
		if (carriage.Engine != null) {
			Locomotive = null;
			PrimaryState = BaseState.Factory.Death;
		}

        return true;
    }

	#region locate cell
	/// <summary>
	/// Returns the target's head link cell when the target is at or behind the character's carriage
	/// index, and its tail link cell when the target is ahead (a lower index).
	/// </summary>
	public Cell FindNearestLinkCellInTargetCarriage(Character character, Carriage carriage) {
		int indexOfCharacterCarriage = GetCarriageIndexBy(character);
		int indexOfTargetCarriage = _carriages.IndexOf(carriage);

		bool isLeft = indexOfTargetCarriage < indexOfCharacterCarriage;
		return !isLeft ? carriage.CarriageLinkHead : carriage.CarriageLinkTail;
	}

	
	/// <summary>
	/// Its use just for enemy standing on train eg for model healers
	/// </summary>
	public Cell FindNearestSpawnPointForEnemy(Character enemy, out Carriage nearestCarriage) {
		// The out parameter is null whenever the method returns null.
		nearestCarriage = null;
		if (enemy.IsConnectedToCarriage) {
			UnityEngine.Debug.LogWarning("FindNearestWindowPoint should be used only for outer enemies");
			return null;
		}
		Vector3 pos = enemy.Position;
		return FindNearestSpawnPointForEnemy(pos, out nearestCarriage);
	}

	/// <summary>
	/// Its use just for enemy standing on train eg for model healers
	/// </summary>
	public Cell FindNearestSpawnPointForEnemy(Vector3 pos, out Carriage nearestCarriage) {
		// The same minDistance is passed by ref through every carriage's grid, and the last
		// carriage whose grid returns a cell supplies both results.
		nearestCarriage = null;
		Cell nearestPoint = null;
		float minDistance = float.MaxValue;
		for (int i = 0; i < _carriages.Count; i++) {
			var carriage = _carriages[i];
			var cell = carriage.Grid.FindNearestSpawnPointForEnemy(pos, ref minDistance);
			if (cell != null) {
				nearestPoint = cell;
				nearestCarriage = carriage;
			}
		}

		return nearestPoint;
	}

	/// <summary>
	/// Uses the same by-ref minimum scan as the enemy spawn search, but asks each grid for a rider
	/// spawn point along the given direction.
	/// </summary>
	public Cell FindRiderSpawnPoint(Vector3 pos, Vector3 direction, out Carriage nearestCarriage, bool occupationCheck = false, bool forceAhead = false) {
		nearestCarriage = null;
		Cell nearestPoint = null;
		float minDistance = float.MaxValue;
		for (int i = 0; i < _carriages.Count; i++) {
			var carriage = _carriages[i];
			var cell = carriage.Grid.FindSpawnPointForRider(pos, direction, ref minDistance, occupationCheck, forceAhead);
			if (cell != null) {
				nearestPoint = cell;
				nearestCarriage = carriage;
			}
		}
		
		return nearestPoint;
	}

	/// <summary>
	/// Uses the same by-ref minimum scan, with the grid's free same-side search.
	/// </summary>
	public Cell FindNearestFreeSameSideSpawnPointForEnemy(Vector3 pos, out Carriage nearestCarriage, bool occupationCheck = false, bool forceAhead = false) {
		nearestCarriage = null;
		Cell nearestPoint = null;
		float minDistance = float.MaxValue;
		for (int i = 0; i < _carriages.Count; i++) {
			var carriage = _carriages[i];
			var cell = carriage.Grid.FindNearestFreeSameSideSpawnPointForEnemy(pos, ref minDistance, occupationCheck, forceAhead);
			if (cell != null) {
				nearestPoint = cell;
				nearestCarriage = carriage;
			}
		}
		
		return nearestPoint;
	}

	public Cell FindNearestShootingPoint(Character character, IAttackable enemy, out Carriage nearestCarriage) {
		nearestCarriage = null;
		if (enemy.IsConnectedToCarriage) {
			UnityEngine.Debug.LogWarning("FindNearestShootingPoint should be used only for outer enemies");
			return null;
		}

        Vector3 startPoint = enemy.Position;
        
        // The range is squared once so it can be compared with squared distances. Height is
        // ignored because the y of the offset is zeroed. Example: an AttackRange of 10 gives 100,
        // so a cell 8 units away (64) is accepted if it is also the nearest one in the sector.
        float characterRange = character.AttackRange;
        characterRange *= characterRange;
		Cell nearestPoint = null;
		float minSqrDistance = float.MaxValue;
        for (int i = 0; i < _carriages.Count; i++) {
            var carriage = _carriages[i];
            int rows = carriage.Grid.RowCount;
            int cols = carriage.Grid.ColumnCount;
            for (int j = 0; j < rows; j++) {
                for (int z = 0; z < cols; z++) {
                    Cell cell = carriage.Grid[z, j];
                    if (cell.CharacterCanStay(character)) {
			            var carriageDist = startPoint - cell.Position;
			            carriageDist.y = 0.0f;
                        float sqrDist = Vector3.SqrMagnitude(carriageDist);
				        if (sqrDist < minSqrDistance && sqrDist <= characterRange && cell.IsInSector(startPoint, !character.IsStanding)) {
					        nearestCarriage = carriage;
					        nearestPoint = cell;
					        minSqrDistance = sqrDist;
				        }
                    }
                }
            }
        }
        return nearestPoint;
    }

	/// <summary>
	/// Starts from Locomotive, so an empty train returns the Locomotive value, which may be null.
	/// Distances are measured between carriage centres in 3D.
	/// </summary>
	public Carriage FindNearestCarriage(Vector3 pos) {
		Carriage nearestCarriage = Locomotive;
		float minSqrDistance = float.MaxValue;
		for (int i = 0; i < _carriages.Count; i++) {
			var carriage = _carriages[i];
			var distSqr = Vector3.SqrMagnitude(carriage.Position - pos);
			if (distSqr < minSqrDistance) {
				minSqrDistance = distSqr;
				nearestCarriage = carriage;
			}
		}
		return nearestCarriage;
	}

	/// <summary>
	/// Its use just for enemy standing on train eg for model healers
	/// </summary>
	public Cell FindNearestShootingPoint(Vector3 pos) {
		// Only window-point cells are considered, measured in full 3D distance.
		Cell nearestCell = null;
		float minSqrDistance = float.MaxValue;
		for (int i = 0; i < _carriages.Count; i++) {
			var carriage = _carriages[i];
			int rows = carriage.Grid.RowCount;
			int cols = carriage.Grid.ColumnCount;
			for (int j = 0; j < rows; j++) {
				for (int z = 0; z < cols; z++) {
					var cell = carriage.Grid[z, j];
					if (cell.IsWindowPoint) {
						float sqrDist = Vector3.SqrMagnitude(pos - cell.Position);
						if (sqrDist < minSqrDistance) {
							nearestCell = cell;
							minSqrDistance = sqrDist;
						}
					}
				}
			}
		}
		return nearestCell;
	}

	/// <summary>
	/// Despite the name, every cell is tested, not only window points. The angle is measured from
	/// the given direction to the offset from the cell to pos. Example: an attackSector of 90
	/// allows cells within 45 degrees. A nearer cell outside the sector is skipped and does not
	/// lower the minimum.
	/// </summary>
	public Cell FindNearestWindowPointInSector(Vector3 pos, Vector3 direction, float attackSector) {
		Cell nearestCell = null;
		float minSqrDistance = float.MaxValue;
		for (int i = 0; i < _carriages.Count; i++) {
			var carriage = _carriages[i];
			int rows = carriage.Grid.RowCount;
			int cols = carriage.Grid.ColumnCount;

			for (int j = 0; j < rows; j++) {
				for (int z = 0; z < cols; z++) {
					var cell = carriage.Grid[z, j];
					Vector3 diff = pos - cell.Position;
					float sqrDist = Vector3.SqrMagnitude(diff);
					if (sqrDist < minSqrDistance) {
						float angle = Vector3.Angle(direction, diff);
						if (angle > attackSector * 0.5f) continue;
						nearestCell = cell;
						minSqrDistance = sqrDist;
					}
				}
			}
		}
		return nearestCell;
	}


	/// <summary>
	/// A carriage not in this train gives index -1, which equals InvalidCarriage. For an unassigned
	/// character, the main overload then has no carriage and returns false.
	/// </summary>
	public bool SpawnCharacter(Character character, int col, int row, Carriage carriage) {
		if (carriage == null || _carriages == null) return false;
		Cell cell = carriage.Grid[col, row];
		return (cell != null) && SpawnCharacter(character, cell, _carriages.IndexOf(carriage));
	}

	
	public bool SpawnCharacter(Character character, Cell cell, Carriage carriage) {
		return SpawnCharacter(character, cell, _carriages.IndexOf(carriage));
	}

	
	/// <summary>
	/// Spawn character in train by given location
	/// </summary>
	/// <param name="character">Spawning character</param>
	/// <param name="col">Carriage column</param>
	/// <param name="row">Carriage row</param>
	/// <param name="carriageIndex">Target Carriage spawn</param>
	public bool SpawnCharacter(Character character, int col, int row, int carriageIndex = 0) {
		// The grid indexer takes the column first and then the row.
		var carriage = GetCarriage(carriageIndex);
		var cell = carriage.Grid[col, row];
		return (cell) != null ? SpawnCharacter(character, cell, carriageIndex) : false;
	}

	/// <summary>
	/// Spawn character in train
	/// </summary>
	/// <param name="character">Spawning character</param>
	/// <param name="spawnCell">Where exactly need to place character in carriage</param>
	/// <param name="carriageIndex">Target Carriage spawn. If null will be find empty place</param>
	/// <returns>Return FALSE if not have place to spawn or cant add to manager</returns>
	public bool SpawnCharacter(Character character, Cell spawnCell = null, int carriageIndex = InvalidCarriage) {
		int assignedCarriageUID = character.ParentId;
		Carriage spawnCarriage = null;
		if (assignedCarriageUID != -1) {
			spawnCarriage = Singleton<CarriageManager>.instance.GetById(assignedCarriageUID);
			if (!_carriages.Contains(spawnCarriage)) {
				spawnCarriage = null;
			}
		} else {
			var isAIControlled = character.IsAIControlled;
			if (carriageIndex != InvalidCarriage) {
				spawnCarriage = _carriages[carriageIndex];
				spawnCell = spawnCell ?? spawnCarriage.Grid.GetSpawnCell(isAIControlled);
			}
			if (spawnCell == null) {
				if (isAIControlled) {
					// The search walks from the tail toward the head for AI characters and from
					// the head toward the tail for everyone else. The first carriage with a spawn
					// cell wins.
					for (int i = _carriages.Count - 1; i >= 0; --i) {
						spawnCarriage = _carriages[i];
						//All non playable character will spawn on last carriage by default
						//If passengers cant is no spawn cell -> will be try next carriage
						spawnCell = spawnCarriage.Grid.GetSpawnCell(true);
						if (spawnCell != null) {
							break;
						}
					}
				} else {
					for (int i = 0; i < _carriages.Count; ++i) {
						spawnCarriage = _carriages[i];
						spawnCell = spawnCarriage.Grid.GetSpawnCell(false);
						if (spawnCell != null) {
							break;
						}
					}
				}
			}
		}

        if (spawnCell != null && spawnCarriage != null && (Singleton<CharacterManager>.instance.Has(character) || Singleton<CharacterManager>.instance.Add(character))) {
            spawnCarriage.EnterCharacter(character, spawnCell);
            // After the character enters, it takes the behavior of any slot found at that
            // carriage, row and column.
            var slot = Singleton<SlotManager>.instance.GetSlotForParentId(spawnCarriage.Id, spawnCell.row, spawnCell.column);
            if (slot != null) {
                character.Behavior = slot.Behavior;
            }

            return true;
        }
        return false;
	}

	/// <summary>
	/// Remove character from train, If character alive then remove him from his carriage
	/// In other cases its need to manually remove characteristics from CharacterManager
	/// </summary>
	/// <param name="character">Removing character</param>
	public void DisembarkingCharacter(Character character) {
		// Does nothing when the character's ParentId does not resolve to a carriage. Otherwise it
		// clears both the assignment and the parent.
		var carriage = Singleton<CarriageManager>.instance.GetById(character.ParentId);
		if (carriage != null) {
			carriage.LeaveCharacter(character);
			character.AssignedCarriageUID = -1;
			character.ParentId = -1;
		}
	}

	/// <summary>
	/// The character's parent carriage must exist. Every cell already occupied by the character is
	/// logged, but the character still enters the cell under its current position.
	/// </summary>
	public void TryToOccupyCell(Character character) {
		var carriage = Singleton<CarriageManager>.instance.GetById(character.ParentId);
		Cell cell = carriage.GetCellForPos(character.Position);
		var cells = carriage.Grid.Cells;
		foreach (var downCell in cells) {
			if (downCell.IsOccupied(character)) {
				UnityEngine.Debug.LogWarning("Trying to occupy cell[" + downCell.row + ", " + downCell.column + "] while cell [" + cell.row + ", " + cell.column + "] is not released");
			}
		}
		carriage.EnterCharacter(character, cell);
	}

	/// <summary>
	/// Releases the cell under the character's current position, so call it before the character
	/// leaves that cell.
	/// </summary>
	public void ReleaseOccupiedCell(Character character) {
		if (Singleton<CarriageManager>.instance != null) {
			var carriage = Singleton<CarriageManager>.instance.GetById(character.ParentId);
			if (carriage != null) {
				var cell = carriage.GetCellForPos(character.Position);
				cell.Release(character);
			}
		}
	}

	#endregion

	public bool IsInTrain(Carriage carriage) {
		return _carriages.Contains(carriage);
	}

	/// <summary>
	/// Returns -1 when the character's parent carriage is not part of this train.
	/// </summary>
	public int GetCarriageIndexBy(Character character) {
		return _carriages.IndexOf(Singleton<CarriageManager>.instance.GetById(character.ParentId));
	}

	public Carriage GetFirstCarriageByType(ECarriageType carriageType) {
		for (int i = 0; i < _carriages.Count; i++) {
			var carriage = _carriages[i];
			if (carriage.CarriageType == carriageType) {
				return carriage;
			}
		}
		return null;
	}

	/// <summary>
	/// Movement updates first, so this frame's speed drives the counters. The local speed is the
	/// distance covered this frame, and Velocity is a per-frame displacement scaled by MovingForce.
	/// </summary>
	public override void Update(float dt) {
		time += dt;
		Movement.Update(dt);
        if (Locomotive != null && Locomotive.Engine != null) {
    		var speed = Speed * dt;
	    	MileageMeters += speed;
		    DistanceFromStart += speed * Locomotive.MovingForce;
		    Velocity = Locomotive.Direction * Speed * dt * Locomotive.MovingForce;

		    // Driving experience grows with distance: the per-metre rate times the metres covered
		    // this frame.
		    if (speed > 0 && Driver != null) {
			    float skillExp = SpecialModifiersSkills.Context.driveSkillExperiencePerMeter * speed;
			    if (skillExp > 0) {
				    Driver.GainExperience(skillExp, ESkillKind.Driving, includeModifier: true);
			    }
		    }

		    // The segment limit is given in miles per hour and is converted to metres per second.
		    // At or above the limit, each carriage takes damage equal to DamageByExcessMaxSpeed
		    // times the relative excess. The excess is scaled by the driver's reduction
		    // coefficient, clamped between 0 and 1, and multiplied by dt. Example: a limit of 20
		    // m/s at 25 m/s gives 0.25. With a coefficient of 1 and dt 0.02 that becomes 0.005, so
		    // a carriage with 100 takes 0.5. A zero limit is skipped to avoid dividing by zero.
		    if (Singleton<Landscape>.instance != null && Singleton<Landscape>.instance.Railroad != null && Locomotive.Data != null && Locomotive.Data.SegmentId >= 0) {
			    RailroadSegment segment = Singleton<Landscape>.instance.Railroad[Locomotive.Data.SegmentId];
			    float segmentSpeed = segment.SpeedLimit * MathHelper.CnvMilePerHourToMeterPerSec;
			    float excessSpeed = Speed - segmentSpeed;
			    if (!(excessSpeed < 0.0f)) {
				    if (!MathHelper.AreFloatsEqual(segmentSpeed, 0)) {
					    float damageReductionCoefficient = 1.0f;
					    if (Driver != null) {
						    damageReductionCoefficient = Driver.DrivingSkill.LocomotiveDamageReductionCoefficient;
					    }
					    float damage = excessSpeed / segmentSpeed * damageReductionCoefficient;
					    damage = Mathf.Clamp(damage, 0, 1) * dt;

					    for (int i = _carriages.Count - 1; i >= 0; --i) {
						    Carriage carriage = _carriages[i];
						    float damageValue = carriage.DamageByExcessMaxSpeed * damage;
						    carriage.AcceptDamage(damageValue, false, carriage.Position);
					    }
				    }
			    }
		    }
        }
	}

	/// <summary>
	/// Callers pass a fraction of MaxPower, as the obstacle-braking restore shows. Without an
	/// engine nothing happens.
	/// </summary>
	public void SetPower(float power) {
		if (Locomotive != null && Locomotive.Engine != null) {
			Locomotive.Engine.SetPower(power);
		}
	}

	/// <summary>
	/// Engines that cannot use the brake are left untouched, so on them IsFullBrake only cuts
	/// power.
	/// </summary>
	public void SetBraking() {
		if (Locomotive != null && Locomotive.Engine != null && Locomotive.Engine.CanUseBreaker) {
			var engine = Locomotive.Engine;
			engine.CoalTransferTime = engine.MaxCoalTransferTime;
			engine.ExpectedPower = 0.0f;
			engine.IsBraking = true;
		}
	}

	/// <summary>
	/// Returns the first matching cell in carriage order. When no cell matches, the out carriage is
	/// the last carriage checked, or null for an empty train.
	/// </summary>
	public Cell GetCell(ECellType type, out Carriage carriage, Cell ignoreCell = null) {
		Cell cell = null;
		carriage = null;
		for (int i = 0; i < _carriages.Count; ++i) {
			carriage = _carriages[i];
			cell = carriage.Grid.GetCell(type, ignoreCell);
			if (cell != null) {
				break;
			}
		}
		return cell;
	}

	/// <summary>
	/// Returns float.MaxValue for an empty train.
	/// </summary>
	public float SqrDistanceTo(Vector3 pos) {
		float minSqrDist = float.MaxValue;
		for (int i = 0; i < _carriages.Count; i++) {
			var sqrDist = _carriages[i].SqrDistanceTo(pos);
			if (sqrDist < minSqrDist) {
				minSqrDist = sqrDist;
			}
		}
		return minSqrDist;
	}

	/// <summary>
	/// If every carriage is skipped, for example a train made only of locomotives with
	/// includeLocomotive false, index stays 0 and the first carriage is returned.
	/// </summary>
	public Carriage NearestCarriage(Vector3 pos, bool includeLocomotive = true) {
		if (_carriages.Count == 0) return null;
		float minSqrDist = float.MaxValue;
		int index = 0;
		for (int i = 0; i < _carriages.Count; i++) {
			if (_carriages[i].IsLocomotive && !includeLocomotive) continue;
			var sqrDist = _carriages[i].SqrDistanceTo(pos);
			if (sqrDist < minSqrDist) {
				index = i;
				minSqrDist = sqrDist;
			}
		}

		return _carriages[index];
	}

    /// <summary>
    /// Builds a list sorted by distance with repeated minimum scans. Each pass adds one unused
    /// carriage or ends the loop. Excluded locomotives never appear in the result.
    /// </summary>
    public List<Carriage> NearestCarriages(Vector3 pos, bool includeLocomotive = true) {
        var carriages = new List<Carriage>();

        while (true) {
            float minSqrDist = float.MaxValue;
            int index = -1;
            for (int i = 0; i < _carriages.Count; i++) {
                Carriage carr = _carriages[i];
                if (carr.IsLocomotive && !includeLocomotive) continue;
                if (carriages.Contains(carr)) continue;
                float sqrDist = carr.SqrDistanceTo(pos);
                if (sqrDist < minSqrDist) {
                    index = i;
                    minSqrDist = sqrDist;
                }
            }

            if (index == -1) break;
            carriages.Add(_carriages[index]);
        }

        return carriages;
    }

	/// <summary>
	/// Compares plain centre distances (magnitude) rather than each carriage's own SqrDistanceTo.
	/// Returns null when the train is empty.
	/// </summary>
	public Carriage SimpleNearestCarriage(Vector3 pos) {
		Carriage result = null;
		float minSqrDist = float.MaxValue;
        for (int i = 0; i < _carriages.Count; i++) {
            float sqrDist = (_carriages[i].Position - pos).magnitude;
            if (sqrDist < minSqrDist) {
                result = _carriages[i];
                minSqrDist = sqrDist;
            }
        }
		return result;
	}

	#region pathfinding
	/// <summary>
	/// One waypoint of a path, together with the Id of the carriage it belongs to (negative when
	/// outside the train).
	/// </summary>
	public struct PathNode {
		public IPositionProvider provider;
		public int parentId;
	}

	/// <summary>
	/// Fills a caller-supplied array and returns the number of nodes used. The array must hold a
	/// door, two nodes per joint crossed, another door, and the target. Example: going from
	/// carriage 0 to a cell in carriage 2 gives joint0 head, joint0 tail, joint1 head, joint1 tail,
	/// then the target, so 5 nodes.
	/// </summary>
	public int BuildPath(Character character, Cell targetCell, PathNode[] path) {
		if ((targetCell.Position - character.Position).sqrMagnitude < 0.0001f) {
			return 0;
		}

		int size = 0;
		int currentCarriageIndex = -1;
		// A character outside the train who is heading aboard starts from the nearest carriage and
		// first walks to that carriage's nearest door.
		if (character.ParentId < 0 && targetCell.ParentId >= 0) {
			var nearestCarriage = SimpleNearestCarriage(character.Position);
			if (nearestCarriage != null) {
				currentCarriageIndex = _carriages.IndexOf(nearestCarriage);

				Cell nearestDoor = nearestCarriage.GetNearestDoor(character.Position);
				if (nearestDoor != null) {
					path[size++] = new PathNode() { provider = nearestDoor, parentId = character.ParentId };
				}
			}
		} else {
			var carriage = Singleton<CarriageManager>.instance.GetById(character.ParentId);
			currentCarriageIndex = _carriages.IndexOf(carriage);
		}

		Carriage targetCarriage = null;
		int targetCarriageIndex = -1;

		// A target outside the train is reached through the carriage nearest to the target
		// position.
		if (targetCell.ParentId < 0) {
			targetCarriage = SimpleNearestCarriage(targetCell.Position);
			targetCarriageIndex = _carriages.IndexOf(targetCarriage);
		} else {
			targetCarriage = Singleton<CarriageManager>.instance.GetById(targetCell.ParentId);
			targetCarriageIndex = _carriages.IndexOf(targetCarriage);
		}
		bool movingDown = currentCarriageIndex < targetCarriageIndex;
		int step = movingDown ? 1 : -1;
		// Walking toward the tail crosses joint i from its head slot to its tail slot. Walking
		// toward the head crosses joint i - 1 in reverse. The loop also ends when the start index
		// is negative.
		while (currentCarriageIndex != targetCarriageIndex && currentCarriageIndex >= 0) {
			int jointIndex = (movingDown) ? currentCarriageIndex : currentCarriageIndex - 1;
			var joint = _joints[jointIndex];
			path[size++] = new PathNode() { provider = (movingDown) ? joint.HeadSlot.cell : joint.TailSlot.cell, parentId = (movingDown) ? joint.HeadCarriage.Id : joint.TailCarriage.Id };
			path[size++] = new PathNode() { provider = (movingDown) ? joint.TailSlot.cell : joint.HeadSlot.cell, parentId = (movingDown) ? joint.TailCarriage.Id : joint.HeadCarriage.Id };
			currentCarriageIndex += step;
		}

		if (targetCell.ParentId < 0) {
			var nearestDoor = targetCarriage.GetNearestDoor(targetCell.Position);
			// The exit door is added only for a character who starts on a carriage. The target is
			// appended unless it is already the last node.
			if (nearestDoor != null && character.ParentId >= 0) {
				path[size++] = new PathNode() { provider = nearestDoor, parentId = targetCarriage.Id };
			}
			if (size == 0 || path[size - 1].provider != targetCell) {
				path[size++] = new PathNode() { provider = targetCell, parentId = targetCell.ParentId };
			}
		} else {
			// For a target on the train, the target node is always added for a character who
			// started outside.
			if (size == 0 || path[size - 1].provider != targetCell || character.ParentId < 0) {
				path[size++] = new PathNode() { provider = targetCell, parentId = targetCarriage.Id };
			}
		}
		return size;
	}
	#endregion

	/// <summary>
	/// Clearing Locomotive also detaches the engine from Movement. The joint and carriage lists
	/// keep their destroyed entries.
	/// </summary>
	public override void Destroy() {
		Locomotive = null;
		TenderCarriage = null;
		
		for (int i = 0; i < _joints.Count; ++i ) {
			_joints[i].Destroy();
		}

		foreach (var carriage in _carriages) {
			carriage.DestroyViewController();
			if (Singleton<CarriageManager>.instance != null) {
			    Singleton<CarriageManager>.instance.Remove(carriage);
			}
			carriage.Destroy();
		}
		base.Destroy();
	}

	/// <summary>
	/// Tears down the views of the train, its carriages and its joints, but keeps every model.
	/// </summary>
	public override void DestroyViewController() {
		foreach (var carriage in _carriages) {
		    carriage.DestroyViewController();
		}
		foreach (var joint in _joints) {
		    joint.DestroyViewController();
		}
		base.DestroyViewController();
	}

	#region special
	/// <summary>
	/// Divides the coal on board by the engine's burn per metre at the current total mass, which
	/// includes coal. Example: 2000 of coal at 0.5 per metre gives 4000. Returns 0 without an
	/// engine or with zero consumption.
	/// </summary>
	public float MaxPosibleDistance {
		get {
			if (Locomotive == null || Locomotive.Engine == null) return 0.0f;
			float spentCoalKgPerMeter = Locomotive.Engine.GetSpendedCoalKgPerMeter(Mass, wmCoalConsumptionRate);
			if (MathHelper.IsZero(spentCoalKgPerMeter)) return 0.0f;
			return (CoalMass / spentCoalKgPerMeter);
		}
	}

	/// <summary>
	/// Static, but it reads userTrain's coal rate. Returns 0 for a zero speed to avoid dividing by
	/// zero. The final factor (2 - rate) gives x1 at a rate of 1 and x1.5 at a rate of 0.5.
	/// </summary>
	public static float GetDaysInTheWay(float distance, float maxSpeed) {
		if (MathHelper.IsZero(maxSpeed)) return 0.0f;
        float distanceMile = distance * MathHelper.CnvMeterToMile;
		float speedMilesPerSec = maxSpeed * MathHelper.CnvMeterPerSecToMilePerHour;
        float timeSec = distanceMile / (speedMilesPerSec * SpecialModifiersTrain.Context.maxSpeedTrainRatioOnWorldMap);
		float timeHours = timeSec / MathHelper.CnvDaysToHours;
		return timeHours * (2 - userTrain.wmCoalConsumptionRate);
	}

	/// <summary>
	/// Forwards the distance to each carriage. The train's own MileageMeters is left unchanged.
	/// </summary>
	public void UpdateMileage(float distanceMeters) {
		foreach (var carriage in _carriages) {
			carriage.UpdateMileage(distanceMeters);
		}
	}

	/// <summary>
	/// Inserts at a list position and lays carriages out for the station. This path neither
	/// rebuilds joints nor registers with CarriageManager. A position beyond Count throws, as
	/// List.Insert does.
	/// </summary>
	public void AddCarriageAtPosition(Carriage carriage, int position) {
		CheckInsertCarriage(carriage);
		carriage.IsOwnedByPlayer = true;
		carriage.IsConnecterToTrain = true;
		carriage.SpeedProvider = this;


        _carriages.Insert(position, carriage);

		carriage.ParentId = this.Id;
		UpdateCarriagesPosition();
		// A carriage's ContainableCarriage, such as the tender linked to the locomotive, is
		// inserted recursively right behind it.
		if (carriage.ContainableCarriage != null) {
			AddCarriageAtPosition(carriage.ContainableCarriage, position + 1);	
		}

		if (UIManager.IsAlive) {
			UIManager.instance.CharacterPanel.SetMinButtonsCount(MaxCrewCount, MaxPassengersCount);
		}
	}

	#endregion

	/// <summary>
	/// Places the carriages directly, with no interpolation, right to left from mainPosition,
	/// separated by ObjectGap. Example: lengths 10 and 6 with a gap of 1 put the first centre at -5
	/// (cursor -11) and the second at -14 (cursor -18).
	/// </summary>
	public void InitStationPosition(Vector3 mainPosition) {
		float tailCoord = 0;

		for (int i = 0; i < _carriages.Count; i++) {
			var carriage = _carriages[i];
			if (i == 0) {
				tailCoord = -carriage.Length / 2;
				carriage.Position = new Vector3(tailCoord, 0, 0) + mainPosition;
				tailCoord -= carriage.Length / 2 + ObjectGap;
			} else {
				carriage.Position = new Vector3(tailCoord - (carriage.Length / 2), 0, 0) + mainPosition;
				tailCoord -= carriage.Length + ObjectGap;
			}
		}
	}

	/// <summary>
	/// An alias of the model Position. Setting it re-lays the carriages out.
	/// </summary>
	public Vector3 PositionOnStation {
		get { return Position; }
		set {
			Position = value;
			UpdateCarriagesPosition();
		} 
	}

	/// <summary>
	/// Uses the same layout as InitStationPosition, but relative to PositionOnStation and moved
	/// through ModelInterpolator. The head's ContainableCarriage is not moved, yet it still takes
	/// up its length in the layout.
	/// </summary>
	private void UpdateCarriagesPosition() {
		float tailCoord = 0;
		Carriage head = null;
		for (int i = 0; i < _carriages.Count; i++) {
			var carriage = _carriages[i];
			if (i == 0) {
				head = carriage;
				tailCoord = -carriage.Length / 2;
				ModelInterpolator.MoveTo(carriage, new Vector3(tailCoord, 0, 0) + PositionOnStation, false);
				tailCoord -= carriage.Length / 2 + ObjectGap;
			} else {
				if (head != null && head.ContainableCarriage != carriage) {
					ModelInterpolator.MoveTo(carriage, new Vector3(tailCoord - (carriage.Length / 2), 0, 0) + PositionOnStation, false);
				} 
				tailCoord -= carriage.Length + ObjectGap;
			}
		}
	}

	/// <summary>
	/// Removes only this carriage, plus its ContainableCarriage recursively, and remembers its old
	/// index in LastCarriageIndex. The result is true only if every removal succeeded. Even for a
	/// carriage not in the train, the recursion, the UI refresh and the re-layout still run. Joints
	/// are untouched.
	/// </summary>
	public bool RemoveCarriage(Carriage carriage) {
		var isRemoved = false;
		if (_carriages.Contains(carriage)) {
			carriage.LastCarriageIndex = _carriages.IndexOf(carriage);
			if (Locomotive == carriage) {
				Locomotive = null;
			}
			if (TenderCarriage == carriage) {
				TenderCarriage = null;
			}
			isRemoved = _carriages.Remove(carriage);
			carriage.ParentId = InvalidCarriage;
		} else {
			UnityEngine.Debug.Log("Trying remove non exist carriage :" + carriage.Name);
		}

		if (carriage.ContainableCarriage != null) {
			isRemoved &= RemoveCarriage(carriage.ContainableCarriage);
		}

		if (UIManager.IsAlive) {
			UIManager.instance.CharacterPanel.SetMinButtonsCount(MaxCrewCount, MaxPassengersCount);
		}

		UpdateCarriagesPosition();
		return isRemoved;
	}

	/// <summary>
	/// A tender carriage separate from the locomotive is never draggable. Every other carriage
	/// follows the flag.
	/// </summary>
	public void EnableInteraction(bool enableInteraction, bool carryMode = false) {
		foreach (var carriage in _carriages) {
            if (carriage == TenderCarriage && carriage != Locomotive) {
                carriage.CanBeDragged = false;
            } else {
                carriage.CanBeDragged = enableInteraction;
            }
			carriage.EnableInteraction(enableInteraction, carryMode);
		}
	}

	public int GetFreeAssignationUID() {
		Carriage carriage;
		return GetFreeAssignationUID(out carriage);
	}

	/// <summary>
	/// Without a CharacterManager, occupancy is counted from the team's train-place assignments.
	/// Otherwise it is counted from each character's AssignedCarriageUID. Returns the UID of the
	/// first carriage with crew capacity above its occupancy. Example: capacity 2 with 2 assigned
	/// is skipped, while capacity 3 with 1 assigned is returned. When none has room, it returns -1
	/// and a null carriage.
	/// </summary>
	public int GetFreeAssignationUID(out Carriage carriage) {
	    if (Singleton<CharacterManager>.instance == null) {
	        const int notFound = -1;
	        int bedId = notFound;
			var team = Game.personPool.Team();
	        for (int i = 0; i < CarriagesCount; ++i) {
	            int occupiedTrainPlaces = 0;
	            carriage = Carriages[i];
				if (carriage.MaxCrewCount <= 0) continue;
			    foreach (var person in team) {
			        var section = person.TrainPlace();
			        if (section != null && section.assignedCarriageUID == carriage.UID) {
			            ++occupiedTrainPlaces;
			        }
			    }

				if (carriage.MaxCrewCount > occupiedTrainPlaces) return carriage.UID;
			}
			carriage = null;
			return bedId;
	    } 

		var characters = Singleton<CharacterManager>.instance.Entities();
		for (int i = 0; i < CarriagesCount; ++i) {
			int occupiedTrainPlaces = 0;
			carriage = _carriages[i];
			if (carriage.MaxCrewCount <= 0) continue;
			for (int j = 0; j < characters.Count; ++j) {
				var character = characters[j];
				if (character != null && character.AssignedCarriageUID == carriage.UID) {
					++occupiedTrainPlaces;
				}
			}

			if (carriage.MaxCrewCount > occupiedTrainPlaces) return carriage.UID;
		}
		carriage = null;
		return -1;
	}

	/// <summary>
	/// Needs a CharacterManager instance. Crew members on a carriage whose assignment matches no
	/// carriage UID get a free carriage, or -1 when every carriage is full.
	/// </summary>
	public void UpdateAssignedCharacters() {
		var characters = Singleton<CharacterManager>.instance.Entities();
		foreach (var character in characters) {
			if (character != null && character.IsConnectedToCarriage && character.IsCrewMember) {
				bool findCarriage = false;
				for (int i = 0; i < CarriagesCount; ++i) {
					if (character.AssignedCarriageUID == Carriages[i].UID) {
						findCarriage = true;
					}
				}
				if (!findCarriage) {
					UnityEngine.Debug.LogWarning(character.Name + " lost assignation! Find new carriage");
					var carriageUID = GetFreeAssignationUID();
					character.AssignedCarriageUID = carriageUID;
				}
			}
		}
	}

	/// <summary>
	/// Re-lays out the carriages, which removes any gap opened by PrepareInsert.
	/// </summary>
	public void ResetOffsets() {
		UpdateCarriagesPosition();
	}

	/// <summary>
	/// Previews an insertion. The carriage at insertIndex and every carriage behind it shift left
	/// by the new carriage's length plus ObjectGap. Example: an insert length of 8 with a gap of 1
	/// shifts them by 9. The tender carriage is never moved or given the gap, but still takes up
	/// its length. With forceLocomotive, only the first carriage moves, to a fixed x shift of 15.
	/// Returns the index to insert at.
	/// </summary>
	public int PrepareInsert(float offsetPosition, float insertCarriageSize, bool forceLocomotive) {
		float tailCoord = 0;
		float locomotiveShift = 15.0f;
		int insertIndex = GetCarriageIndexByOffset(offsetPosition);
		Vector3 insertGap = new Vector3(insertCarriageSize + ObjectGap, 0, 0);
		for (int i = 0; i < _carriages.Count; i++) {
			var carriage = _carriages[i];
			if (i == 0) {
				tailCoord = -carriage.Length / 2.0f;
				if (forceLocomotive) {
					ModelInterpolator.MoveTo(carriage, new Vector3(locomotiveShift, 0, 0) + PositionOnStation, false);
					tailCoord -= carriage.Length / 2.0f + ObjectGap;
					if (carriage.ContainableCarriage != null) {
						tailCoord -= carriage.ContainableCarriage.Length / 2.0f + ObjectGap;
					}
				} else {
					ModelInterpolator.MoveTo(carriage, new Vector3(tailCoord, 0, 0) + PositionOnStation, false);
					tailCoord -= carriage.Length / 2.0f + ObjectGap;
				}
			} else if (!forceLocomotive) {
				if (i != insertIndex || carriage == TenderCarriage) {
					if (carriage != TenderCarriage) {
						ModelInterpolator.MoveTo(carriage, new Vector3(tailCoord - (carriage.Length / 2.0f), 0, 0) + PositionOnStation, false);
					}
					tailCoord -= carriage.Length + ObjectGap;
				} else {
					ModelInterpolator.MoveTo(carriage, new Vector3(tailCoord - (carriage.Length / 2.0f), 0, 0) - insertGap + PositionOnStation, false);
					tailCoord -= carriage.Length + ObjectGap + insertGap.x;
				}
			}
		}
		return insertIndex;
	}

	/// <summary>
	/// Measures how far the position lies to the left of the train's Position.x, minus the carriage
	/// length. The result never falls below the locomotive's length plus the tender's length.
	/// Example: a Position.x of 0, a position.x of -30 and a length of 8 give 22. A locomotive of
	/// 12 with a tender of 6 sets a minimum of 18.
	/// </summary>
	public float GetOffset(Carriage carriage, Vector3 position) {
		float carriageLength = carriage.Length;
		float offset = Position.x - position.x - carriageLength;
		float minOffset = 0;
		if (Locomotive != null) {
			minOffset = (TenderCarriage == null) ? Locomotive.Length : Locomotive.Length + TenderCarriage.Length;
		}
		return (offset <= minOffset) ? minOffset : offset;
	}

	/// <summary>
	/// Counts carriages while the running length (each carriage's length plus ObjectGap) is still
	/// at or below the offset. Example: lengths 10, 8 and 8 with a gap of 1 and an offset of 15
	/// give 2. An offset of 0 gives 1 for a non-empty train, an empty train gives 0, and a large
	/// offset gives Count.
	/// </summary>
	public int GetCarriageIndexByOffset(float offsetPosition) {
		float offset = 0;
		int index = 0;
		while (offset <= offsetPosition && index < _carriages.Count) {
			offset += _carriages[index].Length + ObjectGap;
			++index;
		}
		return index;
	}
	
	#region Factory
	public class Factory : BaseFactory<Train, TrainView, TrainController, TrainContext, TrainHolder, Factory> {
	    /// <summary>
	    /// Sets the static userTrain before adding carriages. Save entries whose created item is
	    /// not a Carriage are skipped. carriageData must be non-null, because its Count is read
	    /// unconditionally.
	    /// </summary>
	    protected override Train InternalCreateModel(TrainContext context) {
	        var train = new Train().InitWithContextMain(context);

            Train.userTrain = train;
	        if (context.locomotiveData != null && context.locomotiveData.carriageSaveData != null && context.locomotiveData.carriageSaveData.itemTypeUID != -1) {
	            var carriage = ItemManager.CreateItem(context.locomotiveData.carriageSaveData) as Carriage;
	            if (carriage != null) {
	                train.AddCarriage(carriage);
	            }
	        }
	        if (context.tenderData != null && context.tenderData.carriageSaveData != null && context.tenderData.carriageSaveData.itemTypeUID != -1) {
	            var carriage = ItemManager.CreateItem(context.tenderData.carriageSaveData) as Carriage;
	            if (carriage != null) {
	                train.AddCarriage(carriage);
	                if (train.Locomotive != null) {
	                    // Linking the tender as the locomotive's ContainableCarriage makes station
	                    // layout and RemoveCarriage treat the two as a unit.
	                    train.Locomotive.ContainableCarriage = carriage;
	                }
	            }
	        }
	        for (int i = 0, iCount = context.carriageData.Count; i < iCount; ++i) {
	            CarriageData data = context.carriageData[i];
	            var car = ItemManager.CreateItem(data.carriageSaveData) as Carriage;
	            if (car != null) {
	                train.AddCarriage(car);
	            }
	        }

	        return train;
	    }

	    /// <summary>
	    /// Call after the model is complete, because only joints that already exist get view
	    /// controllers.
	    /// </summary>
	    public void InitActionViewController(Train train) {
	        CreateVCFromModel(train);
	        foreach (var carriage in train._carriages) {
	            Carriage.Factory.Instance.CreateVCFromModel(carriage);
	        }

			foreach (var joint in train._joints) {
				CarriageJoint.Factory.Instance.CreateVCFromModel(joint);
			}
	    }

        /// <summary>
        /// Station views are created for carriages only. The train itself and its joints get none
        /// here.
        /// </summary>
        public void InitStationViewController(Train train) {
            foreach (var carriage in train.Carriages) {
                Carriage.Factory.Instance.CreateStationVC(carriage);
            }
        }
	}
	#endregion
}
