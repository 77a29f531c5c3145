/*
 * Models an enemy mount that carries rider characters alongside the player's train, steering and
 * pacing itself each frame through a finite state machine. The nested factory builds the model
 * from a context. InitWithContext then fills attachment slots with riders, picks a target point
 * beside a carriage and builds the machine. Each Update refreshes the rider and train readings and
 * recomputes the target point, lets the current state adjust _speed and Direction, then moves the
 * mount and picks an animation state from its speed. The Position and Direction setters carry
 * attached riders along, and a static cell table stops two mounts from claiming the same carriage
 * entry cell.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Transport : TypedModel<TransportContext, Transport>, IDamageable, IAttackable, ITargeted, ICoursable, IDirectionProvider, IPositionProvider
{
    public class Factory : BaseFactory<Transport, TransportView, TransportController, TransportContext, TransportHolder, Factory>
    {
        protected override Transport InternalCreateModel(TransportContext context)
        {
            return new Transport().InitWithContextMain(context);
        }

        /// <summary>
        /// Chooses one URI at random from the whole array, so the index argument is not consulted.
        /// Returns null when the chosen entry is null or empty or when the preloader yields no
        /// prefab, otherwise a fresh instance of the prefab. UnityEngine.Random.Range with int
        /// arguments excludes its upper bound, so any entry from 0 to Length-1 can be picked.
        /// </summary>
        public override GameObject LoadViewModel(string[] resourceUris, int index)
        {
            GameObject viewModel = null;
            var rndIdx = UnityEngine.Random.Range(0, resourceUris.Length);
            var uri = resourceUris[rndIdx];

            if (!string.IsNullOrEmpty(uri))
            {
                var prefab = Preloader.LoadGameObject(uri, false);

                if (prefab != null)
                {
                    viewModel = UnityEngine.Object.Instantiate(prefab);
                }
            }

            return viewModel;
        }
    }

    /// <summary>
    /// Per-attachment-node bookkeeping: where a rider sits relative to the mount, which character
    /// id holds the slot (-1 when free), and the attack sector handed to the rider on attach.
    /// </summary>
    private class Slot
    {
        public bool isOccupied;
        public Vector3 offset;
        public float angle;
        public int characterId;
        public float attackSector;
    }

    public class WaypointPositionProvider : IPositionProvider
    {
        public bool finished;
        public Vector3 Position { get; set; }
    }

    /// <summary>
    /// Each value names one state built by a Create...State method and registered in CreateFsm;
    /// Chase is the starting state.
    /// </summary>
    public enum EState
    {
        Chase,
        Gunfight,
        Stunned,
        Fright,
        Rearing,
        AvoidTrain,
        JumpInside,
        RunAway,
        StandStill,
        AvoidObstacle,
        WayTrainOff
    }

    /// <summary>
    /// Context speed limits and thresholds are multiplied by this before being compared with _speed
    /// and the train speed. Speed divides by it to report _speed back in the context's unit.
    /// </summary>
    private const float MilePerHourToMeterPerSec = 0.44704005f;

    /// <summary>
    /// Keyed by attachment node name; Dictionary.Add throws on a repeated key, so slot node names
    /// in a context must be unique.
    /// </summary>
    private readonly Dictionary<string, Slot> _slots = new Dictionary<string, Slot>();

    /// <summary>
    /// Signed angle in degrees between _defaultDirection and the heading that was last applied to
    /// the riders; the Direction setter rotates riders only by the change from this value.
    /// </summary>
    private float _correctionAngle;
    private Vector3 _previousDirection = DefaultConstants.RailroadDirection;
    private readonly Vector3 _defaultDirection = DefaultConstants.RailroadDirection;

    public delegate void OnCharacterEnterDelegate(Character character, string nodeName);

    private TransportContext _context;

    private int _targetCarriageIndex = -1;
    private float _speed;

    private float _hp;
    private float _mass;

    public Fsm<EState> fsm;

    private float _trainSpeed;
    private Vector3 _trainDirection;
    private Vector3 _trainSideDirection;
    private float _targetSpeed;
    private Vector3 _meToTrainVector;

    public float DistanceToLocomotive { get; private set; }

    public Vector3 MeToTrainVector
    {
        get { return _meToTrainVector; }
    }

    /// <summary>
    /// Chosen by ProvideNextTargetPosition together with _targetAlong and _targetRadius, and turned
    /// into _targetPosition on every Update.
    /// </summary>
    private Carriage _targetCarriage;
    private float _targetAlong;
    private float _targetRadius;

    /// <summary>
    /// Copied in Update before the state machine runs, so the state lambdas and helpers all use the
    /// current frame step.
    /// </summary>
    private float _deltaTime;

    private float _horseRailsTraveled;
    public float gunfightTime;

    public bool stunned;
    public bool rearing;

    /// <summary>
    /// Smallest free-space distance seen so far. It starts very large and only ever decreases, so
    /// DistanceToFreeSpace never reports the mount moving away from free space again.
    /// </summary>
    private float _prevFSDistance = 1000000;
    /// <summary>
    /// Speed captured on the first frame ProvideSpeed finds free space within 25 units; later
    /// frames scale this captured value instead of the current speed.
    /// </summary>
    private float _horseFSStartSpeed;

    /// <summary>
    /// Set by AvoidTrain's Update when the next second of travel would still run into the nearest
    /// carriage; AvoidTrain's transition keeps the state while it holds.
    /// </summary>
    private bool isAvoidState;

    public GOAP.WaypointTarget HorseRails
    {
        private get;
        set;
    }

    public float AnimationSpeed
    {
        get { return _animationSpeed; }
    }

    /// <summary>
    /// Forwards the flag to every character currently parented to this Id; there is no getter.
    /// </summary>
    public bool EnableTrainEntering
    {
        set
        {
            var characters = Singleton<CharacterManager>.instance.Entities(Id);
            for (var i = 0; i < characters.Count; i++)
            {
                characters[i].EnableTrainEntering = value;
            }
        }
    }

    public float FrightTime
    {
        get;
        private set;
    }

    public bool IsOnRightSideToTrain
    {
        get;
        private set;
    }

    public override Vector3 Position
    {
        get
        {
            return base.Position;
        }

        // Shifts every character parented to this Id by the same delta before storing the new
        // position, so riders keep their offsets. Example: moving from (0,0,0) to (1,0,2) moves
        // each rider by (1,0,2).
        set
        {
            Vector3 oldPos = base.Position;
            Vector3 dif = value - oldPos;
            Singleton<CharacterManager>.instance.AdjustPosition(Id, dif);
            base.Position = value;
        }
    }

    public override Vector3 Direction
    {
        get
        {
            return base.Direction;
        }

        // Rotates riders only when the heading really changes. The signed XZ angle from
        // _defaultDirection to the new heading takes its sign from the 2D cross product and its
        // size from Acos of the dot product, converted from radians to degrees. Riders are then
        // turned about the transport's position by the difference from the last applied angle.
        // Example: a last angle of 10 and a new angle of 30 rotate riders by -20 degrees about
        // DefaultRotationAxis, and _correctionAngle becomes 30. The Acos form assumes both vectors
        // have unit length in XZ.
        set
        {
            if (MathHelper.IsFloatNotNull((_previousDirection - value).sqrMagnitude))
            {
                var cross = _defaultDirection.x * value.z - _defaultDirection.z * value.x;
                var angle = Mathf.Sign(cross) * Mathf.Acos(_defaultDirection.x * value.x + _defaultDirection.z * value.z) * 57.29578f;
                var delta = angle - _correctionAngle;
                if (Mathf.Abs(delta) > 0)
                {
                    var rot = Quaternion.AngleAxis(-delta, DefaultConstants.DefaultRotationAxis);
                    Singleton<CharacterManager>.instance.AdjustRotation(Id, Position, rot);
                    _correctionAngle = angle;
                }
                _previousDirection = value;
            }
            base.Direction = value;
        }
    }

    public float Hp
    {
        get { return _hp; }
        // A value of zero or less is stored as 0, and the transport is removed from
        // TransportManager and destroyed. This also happens on the first assignment in
        // InitWithContext if the context hp is not positive.
        private set
        {
            _hp = value;
            if (value <= 0)
            {
                _hp = 0;
                Singleton<TransportManager>.instance.Remove(this);
                Destroy();
            }
        }
    }

    public bool IsConnectedToCarriage
    {
        get { return false; }
    }

    public Vector3 AttackOffset
    {
        get { return Vector3.up; }
    }

    public float BaseHp { get; private set; }

    public float Durability { get; private set; }

    public int Width { get; private set; }

    public int Length { get; private set; }

    /// <summary>
    /// The total adds the mass CharacterManager reports for everything under this Id to the
    /// transport's own mass.
    /// </summary>
    public float Mass
    {
        get
        {
            return _mass + Singleton<CharacterManager>.instance.Mass(Id);
        }
        private set
        {
            _mass = value;
        }
    }

    /// <summary>
    /// Converts the stored metres-per-second value back, e.g. 8.9408 m/s reports as 20.
    /// </summary>
    public float Speed
    {
        get { return _speed / MilePerHourToMeterPerSec; }
    }

    public float OriginalSpeed
    {
        get { return _speed; }
    }

    public float RelativeSpeed
    {
        get { return _speed / _context.speedLimit.y; }
    }

    public float MaxSpeed
    {
        get { return _context.speedLimit.y; }
    }

    public float RotationSpeed
    {
        get;
        private set;
    }

    /// <summary>
    /// _targetPosition is the point most states steer toward; _targetPositionOpposite is its mirror
    /// across the target carriage.
    /// </summary>
    private Vector3 _targetPosition;
    private Vector3 _targetPositionOpposite;

    // pathfinding
    private int _detourIdx;
    /// <summary>
    /// AvoidObstacle's working data: the box being avoided, the two detour waypoints, the current
    /// waypoint, and the distance to it last frame.
    /// </summary>
    private BoxCollider _obstacle;
    private Vector3 _destination;
    private float _distanceToDestination;
    private readonly List<Vector3> _detour = new List<Vector3>();

    public float MaxSideSpeed { get; private set; }

    private Cell _jumpInCell;
    /// <summary>
    /// Steps through 0, 1 and 2 in JumpInside as the mount lines up with its cell; IsRiderCanJumpIn
    /// requires 2.
    /// </summary>
    public int _closingPhase;
    public int _jumpInPhase;

    /// <summary>
    /// A random 0..2 offset drawn once per transport and added to middleZoneDistance in the fright
    /// check.
    /// </summary>
    private float _frightDistanceOffset;
    private float _animationSpeed = 1;
    private Vector3 _separation = Vector3.zero;

    private Character _character;

    /// <summary>
    /// Shared by all transports: maps each transport to the carriage cell it is heading for, so
    /// HorseCanStartJumpInState and TakeTargetCell can refuse a cell another transport already
    /// holds. Entries are removed only by ReleaseTargetCell.
    /// </summary>
    private static readonly Dictionary<Transport, Cell> AllTargetCells = new Dictionary<Transport, Cell>();

	public Transport()
	{
		
	}

    /// <summary>
    /// True only while a rider is cached, has Hp above zero and is not preparing to die.
    /// </summary>
    public bool IsValid()
    {
        return _character != null && _character.Hp > 0f && _character.IsPreparingToDeath == false;
    }

    /// <summary>
    /// Casts a ray from one unit above the transport toward _targetPosition, limited to the
    /// Obstacle layer. The ray is as long as the current speed but never shorter than 10, so at 4
    /// m/s it reaches 10 units and at 15 m/s it reaches 15. A hit whose collider is not a
    /// BoxCollider still returns true with a null outBounds, which the caller treats as no
    /// obstacle.
    /// </summary>
    private bool GetObstacleOnPath(out BoxCollider outBounds)
    {
        RaycastHit hit;
        var verticalOffset = Vector3.up;
        var distance = _speed < 10f ? 10f : _speed;
        var toTarget = (_targetPosition - Position).normalized;
        var obstacleMask = 1 << LayerMask.NameToLayer("Obstacle");

        if (Physics.Raycast(Position + verticalOffset, toTarget, out hit, distance, obstacleMask))
        {
            var b = hit.collider as BoxCollider;
            outBounds = b;
            return true;
        }

        outBounds = null;
        return false;
    }

    /// <summary>
    /// Whistle callback registered in InitWithContext and removed in Destroy. A whistle heard
    /// within whistleStunDistance of the locomotive restarts FrightTime, which Update counts down
    /// and which forces the Fright state.
    /// </summary>
    private void OnTrainWhistle(BaseState trainState)
    {
        if (trainState == BaseState.Factory.TrainEngineWhistle)
        {
            var locomotive = Train.userTrain.Locomotive;
            if (locomotive != null)
            {
                var dist = Vector3.Distance(locomotive.Position, Position);
                if (dist < _context.whistleStunDistance)
                {
                    FrightTime = _context.fringhtTime;
                }
            }
        }
    }

    /// <summary>
    /// Gets free space distance in local view. Lower values mean it's closer to free space => horse rears.
    /// </summary>
    private float DistanceToFreeSpace()
    {
        // Returns a large value without touching the latched minimum when there is no mini-game
        // manager or its free-space distance lies outside 0..100.
        var mgm = Singleton<MiniGameManager>.instance;
        if (mgm == null || mgm.FreeSpaceDistance < 0 || mgm.FreeSpaceDistance > 100)
        {
            return 10000000;
        }
        var p = mgm.FreeSpacePosition;
        var d = mgm.FreeSpaceDirection;
        // fsDir is horizontal and perpendicular to the free-space direction. The cross product's
        // magnitude is the distance from the transport to the line through the free-space position
        // along fsDir; 3 is subtracted and the result floored at 0. Example: a perpendicular
        // distance of 8 gives 5.
        var fsDir = Vector3.Cross(d, Vector3.up).normalized;

        var distance = Vector3.Cross(fsDir, p - Position).magnitude - 3;

        if (distance < 0)
            distance = 0;

        if (distance < _prevFSDistance)
            _prevFSDistance = distance;

        return _prevFSDistance;
    }

    /// <summary>
    /// Checks the overrides in a fixed order, and the first match wins: no rider, a collision
    /// course with a carriage, fright near the target carriage, stun, closeness to free space, a
    /// rearing request, a possible jump-in, then a new obstacle. If none applies, the caller's
    /// proposed state stands. Reordering these checks changes which behaviour dominates when
    /// several apply.
    /// </summary>
    private EState GetPriorityTransition(EState inState)
    {
        if (_character == null)
        {
            return EState.RunAway;
        }

        // The collision probe is as long as the transport's speed lead over the train, clamped
        // between 0 and the raw upper speed limit. When the train is at least as fast, the probe
        // has zero length.
        var diff = _speed - _trainSpeed;
        if (IsImpactingTrain(Direction, Mathf.Clamp(diff, 0f, _context.speedLimit.y)))
        {
            return EState.AvoidTrain;
        }

        // Fright needs low morale or an active FrightTime, plus a target carriage within the
        // middle zone plus this transport's random offset, so nearby mounts do not all break off
        // at the same distance.
        if ((_character.RelativeMorale < _character.RiderMoraleFright || FrightTime > 0) && _targetCarriage != null &&
            Vector3.Distance(Position, _targetCarriage.Position) < _frightDistanceOffset + _context.middleZoneDistance)
        {
            return EState.Fright;
        }

        if (stunned)
        {
            return EState.Stunned;
        }

        if (DistanceToFreeSpace() < 2)
        {
            return EState.Rearing;
        }

        if (rearing)
        {
            return EState.Rearing;
        }

        if (HorseCanStartJumpInState())
        {
            return EState.JumpInside;
        }

        // Only one obstacle is tracked at a time: while _obstacle is set the raycast is skipped,
        // and AvoidObstacle's Leave clears it.
        if (_context.detourObstacles && _obstacle == null)
        {
            if (GetObstacleOnPath(out _obstacle) && _obstacle != null)
            {
                return EState.AvoidObstacle;
            }
        }

        return inState;
    }

    /// <summary>
    /// Order matters here. _context is set before the speed line reads it, and Position is set
    /// before the slots so riders are placed relative to it. The rider is cached before CreateFsm
    /// and ProvideNextTargetPosition, which returns early without one. Ids are negative and shifted
    /// by 100, e.g. NextId 5 gives -105.
    /// </summary>
    protected override Transport InitWithContext(TransportContext context)
    {
        Name = context.name;
        Width = context.width;
        Length = context.length;
        Mass = context.mass;
        var hp = context.hp;
        Hp = hp;
        BaseHp = hp;
        RotationSpeed = context.rotationSpeed;
        MaxSideSpeed = context.maxSideSpeed;
        _context = context;
        Durability = context.durability;
        ParentId = -1;
        // Starts at the upper speed limit converted to metres per second.
        _speed = _context.speedLimit.y * MilePerHourToMeterPerSec;
        Direction = Vector3.right;
        OnPrimaryStateChanged += OnStateChanged;
        Id = -NextId - 100;
        
        Position = context.position;
        _frightDistanceOffset = UnityEngine.Random.Range(0f, 2f);

        if (context.slots != null)
        {
            // For each slot, the character context is read from the prefab or loaded resource only
            // to decide which weapons to create. The model itself is the slot's existing
            // character, else one built from the prefab, else one built from the URI. Weapon
            // entries whose itemID is -1 are skipped.
            foreach (var slot in context.slots)
            {
                CharacterContext character;
                if (slot.characterPrefab != null)
                {
                    character = slot.characterPrefab.GetComponent<CharacterHolder>().Context;
                }
                else
                {
                    var go = Preloader.LoadGameObject(slot.characterUri, false);
                    character = go.GetComponent<CharacterHolder>().Context;
                }

                var characterModel = slot.character ?? (slot.characterPrefab ? Character.Factory.Instance.CreateModelFromPrefab(slot.characterPrefab) : Character.Factory.Instance.CreateModelFromUri(slot.characterUri));
                characterModel.IsEnemy = true;

                if (character.rangeWeaponItem.itemID != -1)
                {
                    var rangeWeaponItem = Weapon.Factory.Instance.CreateWeaponItem(character.rangeWeaponItem);
                    characterModel.PrimaryWeaponItemHolder.AddItem(rangeWeaponItem);
                }

                if (character.meleeWeaponItem.itemID != -1)
                {
                    var meleeWeaponItem = Weapon.Factory.Instance.CreateWeaponItem(character.meleeWeaponItem);
                    characterModel.SecondaryWeaponItemHolder.AddItem(meleeWeaponItem);
                }

                var attachmentNode = slot.attachmentNodeName;
                _slots.Add(attachmentNode,
                    new Slot
                    {
                        characterId = -1,
                        isOccupied = false,
                        angle = slot.angle,
                        offset = slot.position,
                        attackSector = slot.attackSector
                    });

                // Keeps a slot's pre-existing character from being registered twice.
                if (Singleton<CharacterManager>.instance.Has(characterModel) == false)
                {
                    Singleton<CharacterManager>.instance.Add(characterModel);
                }

                AttachCharacter(characterModel, attachmentNode);
            }
        }

        // The first entity parented to this Id becomes the rider unless it is preparing to die;
        // Update repeats this every frame.
        var characters = Singleton<CharacterManager>.instance.Entities(Id);
        _character = characters.Count == 0
            ? null
            : (characters[0].IsPreparingToDeath ? null : characters[0]);

        fsm = CreateFsm();
        ProvideNextTargetPosition();

        if (Train.userTrain != null && Train.userTrain.Locomotive != null)
            Train.userTrain.Locomotive.Engine.Whistle.AddAction(OnTrainWhistle);

        return this;
    }

    /// <summary>
    /// Releases any different cell this transport holds, then claims the new one only if no
    /// transport holds it. Requesting the cell already held changes nothing, and requesting null
    /// just releases. If another transport holds the requested cell, this one ends with _jumpInCell
    /// null, which makes the JumpInside transition leave the state.
    /// </summary>
    private void TakeTargetCell(Cell targetCell)
    {
        if (AllTargetCells.ContainsKey(this))
        {
            if (AllTargetCells[this] != targetCell)
            {
                ReleaseTargetCell();
            }
        }

        if (targetCell != null && AllTargetCells.ContainsValue(targetCell) == false)
        {
            _jumpInCell = targetCell;
            AllTargetCells.Add(this, _jumpInCell);
        }
    }

    private void ReleaseTargetCell()
    {
        AllTargetCells.Remove(this);
        _jumpInCell = null;
    }

    public Character GetRider()
    {
        return _character;
    }

    private Fsm<EState>.State CreateChaseState()
    {
        var state = new Fsm<EState>.State();
        state.StateId = EState.Chase;
        state.Enter = () =>
        {
        };
        state.Update = () =>
        {
            SeparateHorse();
            SwapIfImpacted();

            // When the train is above the strafe-back threshold and the target lies behind the
            // heading, the transport drops back for this frame instead of approaching. It aims for
            // 80% of train speed and turns toward the train's direction 1.5 times faster than
            // usual.
            var isInFront = Vector3.Dot(Direction, (_targetPosition - Position).normalized) > 0f;
            if (_trainSpeed > _context.minTrainSpeedToStrafeBack * MilePerHourToMeterPerSec && !isInFront)
            {
                _targetSpeed = _trainSpeed - _trainSpeed * 0.2f;
                _speed = ProvideSpeed(_speed, _targetSpeed, _deltaTime);
                Direction = Vector3.Lerp(Direction, _trainDirection, _deltaTime * RotationSpeed * 1.5f).normalized;
                return;
            }
        
            var minLimit = _context.speedLimit.x * MilePerHourToMeterPerSec;
            var maxLimit = _context.speedLimit.y * MilePerHourToMeterPerSec;
            var direction = _targetPosition - Position;
            var distance = direction.magnitude;
            // Within maxSpeedDistance.x of the target, the speed scales with the train between the
            // lower and upper limits. Example: limits of 4 and 10 m/s with the train at 5 m/s give
            // t = 0.5 and a target of 7. Farther away it runs at the upper limit. A target below
            // the train speed is also replaced by the upper limit.
            if (distance < _context.maxSpeedDistance.x)
            {
                var t = _trainSpeed < maxLimit ? _trainSpeed / maxLimit : 1.0f;
                _targetSpeed = Mathf.Lerp(minLimit, maxLimit, t);
            }
            else
            {
                _targetSpeed = maxLimit;
            }

            if (_targetSpeed < _trainSpeed)
            {
                _targetSpeed = maxLimit;
            }

            _targetSpeed = Mathf.Clamp(_targetSpeed, 0, maxLimit);

            _speed = ProvideSpeed(_speed, _targetSpeed, _deltaTime);

            // The steering direction is flattened to the ground plane before the heading is
            // blended toward it.
            direction.y = 0.0f;
            direction = direction.normalized;
            Direction = Vector3.Lerp(Direction, direction, _deltaTime * RotationSpeed).normalized;
        };

        // Reaching switchDistance goes straight to Gunfight without the priority checks; a
        // possible jump-in still passes through them.
        state.Transition = () =>
        {
            if (HorseCanStartJumpInState())
            {
                return GetPriorityTransition(EState.JumpInside);
            }

            var diff = (_targetPosition - Position).magnitude;
            if (diff < _context.switchDistance)
            {
                return EState.Gunfight;
            }

            return GetPriorityTransition(EState.Chase);
        };

        return state;
    }

    private Fsm<EState>.State CreateGunfightState()
    {
        var state = new Fsm<EState>.State();
        state.StateId = EState.Gunfight;
        state.Enter = () =>
        {
            // Each entry draws a fresh duration from the gunfightTime range.
            gunfightTime = UnityEngine.Random.Range(_context.gunfightTime.x, _context.gunfightTime.y);
        };
        state.Update = () =>
        {
            SeparateHorse();

            // Rides parallel to the train and matches its speed, but never targets less than the
            // lower limit.
            Direction = Vector3.Lerp(Direction, _trainDirection, _deltaTime * RotationSpeed).normalized;

            var minLimit = _context.speedLimit.x * MilePerHourToMeterPerSec;
            _targetSpeed = _trainSpeed > minLimit ? _trainSpeed : minLimit;
            _speed = ProvideSpeed(_speed, _targetSpeed, _deltaTime);
        };
        // After the drawn duration a new target is chosen. Wrapping back to the last carriage
        // while the train is slower than the strafe-back threshold sends the mount away from the
        // track; otherwise it chases the new target. Neither exit consults the priority checks.
        state.Transition = () =>
        {
            float curTimeInState = fsm.TimeInState;
            if (curTimeInState < gunfightTime)
            {
                return GetPriorityTransition(EState.Gunfight);
            }

            var isFromFrontToRight = ProvideNextTargetPosition();
            if (isFromFrontToRight && _trainSpeed < _context.minTrainSpeedToStrafeBack * MilePerHourToMeterPerSec)
            {
                return EState.WayTrainOff;
            }

            return EState.Chase;
        };

        return state;
    }

    private Fsm<EState>.State CreateAvoidTrainState()
    {
        var state = new Fsm<EState>.State();
        state.StateId = EState.AvoidTrain;
        state.Enter = () =>
        {
            isAvoidState = false;
        };
        state.Update = () =>
        {
            var color = Color.yellow;
            var direction = _trainDirection;
            var carriage = Train.userTrain.SimpleNearestCarriage(Position);
            // Standing inside a carriage footprint pushes the transport sideways out of it at one
            // unit per second, toward whichever side of the carriage centre it is on.
            if (carriage != null && carriage.IsInside(Position))
            {
                var carriageToMe = Position - carriage.Position;
                var forwardDirection = Vector3.Cross(carriage.Direction, Vector3.up).normalized;
                var cross = Vector3.Dot(forwardDirection, carriageToMe.normalized);

                if (cross > 0.0f)
                {
                    // move to the right
                    Position += forwardDirection * _deltaTime;
                    direction = forwardDirection;
                }
                else
                {
                    // move to the left
                    Position += forwardDirection * _deltaTime * -1;
                    direction = forwardDirection*-1;
                }
            }
            else
            {
                SeparateHorse();

                var velocity = Direction * _speed;
                color = Color.magenta;
                direction = _trainDirection;
                var trainTargetSpeed = _trainSpeed;
                if (carriage != null)
                {
                    // Probes from the point one second ahead, along the heading, for another
                    // second of travel.
                    isAvoidState = carriage.Intersects(Position + velocity, Direction, velocity.magnitude, 0f);
                    if (isAvoidState)
                    {
                        var carriageToMe = Position - carriage.Position;
                        var forwardDirection = Vector3.Cross(carriage.Direction, Vector3.up).normalized;
                        var cross = Vector3.Dot(forwardDirection, carriageToMe.normalized);
                        var dot = Vector3.Dot(Direction, carriage.Direction);
                        // Steering weights the carriage direction by 2 and the outward side by 1.
                        // The sign of each depends on which side the transport is on and whether
                        // it faces with or against the train. The target speed shrinks near the
                        // carriage centre: 2 units away gives t = 0.5 and half the current speed,
                        // while 4 units or more keeps full speed.
                        var t = Mathf.Clamp01(Vector3.Distance(Position, carriage.Position) / 4);
                        var a = 2;
                        if (cross > 0.0f)
                        {
                            // at right
                            if (dot > 0.0f)
                            {
                                // move in same direction as train
                                direction = (carriage.Direction * a + forwardDirection).normalized;
                            }
                            else
                            {
                                // move in opposite direction as train
                                direction = (carriage.Direction * -a + forwardDirection).normalized;
                            }
                        }
                        else
                        {
                            // at left
                            if (dot > 0.0f)
                            {
                                // move in same direction as train
                                direction = (carriage.Direction * a + forwardDirection * -1).normalized;
                            }
                            else
                            {
                                // move in opposite direction as train
                                direction = (carriage.Direction * -a + forwardDirection * -1).normalized;
                            }
                        }
                        trainTargetSpeed = Mathf.Lerp(0, _speed, t);
                    }
                }
                direction.y = 0.0f;
                direction.Normalize();
                _speed = ProvideSpeed(_speed, trainTargetSpeed, _deltaTime);
                
            }
            // Debug ray: yellow while escaping a footprint, magenta otherwise.
            Debug.DrawRay(Position + new Vector3(0, 3, 0), direction * 4, color);

            // Turns twice as fast as the normal rotation rate so the escape heading takes effect
            // quickly.
            Direction = Vector3.Lerp(Direction, direction, _deltaTime * RotationSpeed * 2).normalized;
        };

        state.Transition = () =>
        {
            if (isAvoidState)
            {
                return EState.AvoidTrain;
            }

            var isFromFrontToRight = ProvideNextTargetPosition();

            if (isFromFrontToRight && _trainSpeed < _context.minTrainSpeedToStrafeBack * MilePerHourToMeterPerSec)
            {
                return EState.WayTrainOff;
            }
            return GetPriorityTransition(EState.Chase);
        };

        return state;
    }

    private Fsm<EState>.State CreateStunState()
    {
        var state = new Fsm<EState>.State();
        state.StateId = EState.Stunned;
        // Holds the state for timeInStunSeconds before the priority checks run again.
        state.Transition = () =>
        {
            var curTimeInState = fsm.TimeInState;
            if (curTimeInState < _context.timeInStunSeconds)
            {
                return EState.Stunned;
            }

            return GetPriorityTransition(EState.Chase);
        };
        state.Update = () =>
        {
            // Creeps at 0.01 rather than 0 for the whole stun.
            _speed = 0.01f;
        };
        // Clearing the stunned request lets it be raised again while the state runs.
        state.Enter = () =>
        {
            stunned = false;
            PrimaryState = BaseState.Factory.Rear;
        };

        return state;
    }

    private Fsm<EState>.State CreateFrightState()
    {
        var state = new Fsm<EState>.State();
        state.StateId = EState.Fright;
        state.Enter = () =>
        {
            _closingPhase = 0;

            ProvideNextTargetPosition();
            ReleaseTargetCell();
        };
        state.Update = () =>
        {
            SeparateHorse();

            var carriage = Train.userTrain.SimpleNearestCarriage(Position);
            if (carriage != null)
            {
                var carriageToMe = Position - carriage.Position;
                var forwardDirection = Vector3.Cross(carriage.Direction, Vector3.up).normalized;

                var cross = Vector3.Dot(forwardDirection, carriageToMe.normalized);
                // The flee point is 50 units ahead along the carriage and 50 units out on the side
                // the transport already occupies, so it veers away without crossing the track.
                var dir = (carriage.Position +
                           carriage.Direction * 50.0f +
                           ((cross < 0 ? -1 : 1) * forwardDirection * 50) -
                           Position).normalized;
                dir.y = 0;

                Direction = Vector3.Lerp(Direction, dir.normalized, _deltaTime * RotationSpeed).normalized;
            }

            var minLimit = _context.speedLimit.x * MilePerHourToMeterPerSec;
            // Follows at the train speed divided by 1.2 (e.g. 12 becomes 10), or at the lower
            // limit when the train is slower.
            _targetSpeed = _trainSpeed > minLimit ? _trainSpeed / 1.2f : minLimit;
            _speed = ProvideSpeed(_speed, _targetSpeed, _deltaTime);
        };
        // An active FrightTime keeps the state even if a priority override would apply.
        state.Transition = () =>
        {
            if (FrightTime > 0f)
            {
                return EState.Fright;
            }

            return GetPriorityTransition(EState.Chase);
        };

        return state;
    }

    private Fsm<EState>.State CreateRearingState()
    {
        var state = new Fsm<EState>.State();
        state.StateId = EState.Rearing;
        // Locked in for 2.5 seconds. On exit the animation state is reset from speed so it leaves
        // Rear.
        state.Transition = () =>
        {
            var curTimeInState = fsm.TimeInState;
            if (curTimeInState < 2.5f)
            {
                return EState.Rearing;
            }

            PrimaryState = GetStateBySpeed(_speed);
            return GetPriorityTransition(EState.Chase);
        };
        state.Update = () =>
        {
            // Speed moves toward 0.01 by acceleration * dt, and the clamp's lower bound keeps it
            // from going below 0.01. After the first second the transport turns back toward its
            // target.
            _targetSpeed = 0.01f;
            var diff = _speed < _targetSpeed ? _context.acceleration * _deltaTime : -_context.acceleration * _deltaTime;
            _speed = Mathf.Clamp(_speed + diff, _targetSpeed, _context.speedLimit.y * MilePerHourToMeterPerSec);
            if (fsm.TimeInState > 1)
            {
                var direction = (_targetPosition - Position).normalized;
                Direction = Vector3.Lerp(Direction, direction, _deltaTime * RotationSpeed).normalized;
            }
        };

        state.Enter = () =>
        {
            // Clearing rearing lets a later request trigger the state again; SwapIfImpacted may
            // flip the target to the other side of the train.
            rearing = false;
            PrimaryState = BaseState.Factory.Rear;
            _animationSpeed = 1f;

            SwapIfImpacted();
        };

        return state;
    }

    private Fsm<EState>.State CreateJumpInState()
    {
        var state = new Fsm<EState>.State();
        state.StateId = EState.JumpInside;
        state.Enter = () =>
        {
            _closingPhase = 0;
            _jumpInPhase = 0;
        };
        state.Update = () =>
        {
            SeparateHorse();

            Carriage targetCarriage;
            // The nearest suitable cell is looked up again every frame and claimed through
            // TakeTargetCell; steering and speed change only while a cell is held.
            var targetCell = Train.userTrain.FindRiderSpawnPoint(Position, Direction, out targetCarriage, true, true);
            TakeTargetCell(targetCell);

            if (_jumpInCell != null)
            {
                // A horizontal perpendicular to the carriage, flipped when the transport is on the
                // right side. The approach point therefore sits beside the cell on the transport's
                // own side, riderMinDistanceToEnterCarriage minus 0.3 units away, at rail height.
                var carriageDirectionCross = new Vector3(-targetCarriage.Direction.z,
                    targetCarriage.Direction.y,
                    targetCarriage.Direction.x);

                if (IsOnRightSideToTrain)
                {
                    carriageDirectionCross *= -1;
                }

                var offset = BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.riderMinDistanceToEnterCarriage - 0.3f;
                var t = Mathf.Clamp(_trainSpeed / Train.userTrain.Movement.CachedMaxSpeed, 0f, 1f);
                var dot = Vector3.Dot(targetCarriage.Direction, Direction);

                var jumpInPosition = _jumpInCell.Position + carriageDirectionCross * offset;
                jumpInPosition.y = Railroad.RailroadYOffset;

                // Despite its name, this is true when the transport is behind the cell along the
                // carriage direction.
                var isOnRightSide = Vector3.Dot(targetCarriage.Direction, (Position - _jumpInCell.Position).normalized) < 0;
                // The aim shifts half a unit outward and 3 units back along the carriage, scaled
                // by distance: the full shift at 5 units or more, none at 1 unit, and a quarter of
                // it reversed at 0 units.
                var carriageMoveAndRotOffset = carriageDirectionCross * 0.5f + targetCarriage.Direction * 3f * -1;

                var offsetDist = Mathf.Clamp((Vector3.Distance(Position, jumpInPosition) - 1) / 4f, -0.5f, 1);
                var offsetPosition = jumpInPosition + carriageMoveAndRotOffset * offsetDist;

                var finalTargetVector = offsetPosition - Position;
                var targetVector = jumpInPosition - Position;
                var tVector = Mathf.Clamp01(targetVector.magnitude/5);

                // Phase 0 becomes 1 within riderMinDistanceToEnterCarriage + 5 of the approach
                // point with speed within 5 of the train, and the rider is warned. Phase 1 becomes
                // 2 within the minimum distance, with speed within 2 and the heading aligned with
                // the carriage (dot above 0.94, about 20 degrees), or opposite it when the train
                // is below 1. Update never steps a phase back.
                if (_closingPhase == 0)
                {
                    if (targetVector.magnitude < BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.riderMinDistanceToEnterCarriage + 5f &&
                        Mathf.Abs(_speed - _trainSpeed) < 5)
                    {
                        if (_character != null)
                            _character.WarningState = true;

                        _closingPhase = 1;
                    }
                }

                if (_closingPhase == 1)
                {
                    if (targetVector.magnitude < BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.riderMinDistanceToEnterCarriage &&
                        Mathf.Abs(_speed - _trainSpeed) < 2)
                    {
                        if (dot > 0.94f || (dot < -0.94f && _trainSpeed < 1))
                        {
                            _closingPhase = 2;
                        }
                    }
                }

                var finalTargetVectorNorm = finalTargetVector.normalized;
                var carriageDirection = targetCarriage.Direction;
                if (finalTargetVectorNorm.sqrMagnitude < 0.0001f)
                    finalTargetVectorNorm = carriageDirection;

                // When behind the cell or with the train below the lower limit, the transport
                // steers at the offset aim; otherwise it follows the carriage direction. A faster
                // train relative to its cached max pulls the heading further toward the carriage
                // direction. tVector blends back to the carriage direction as the approach point
                // comes within 5 units.
                var toFin = isOnRightSide || _trainSpeed < _context.speedLimit.x * MilePerHourToMeterPerSec
                    ? finalTargetVectorNorm
                    : carriageDirection;

                var horseDirection =
                    Vector3.Lerp(toFin, carriageDirection, t).normalized;

                var currentDirection =
                    Vector3.Lerp(carriageDirection, horseDirection, tVector);
                currentDirection.y = 0;

                Direction = Vector3.Lerp(Direction, currentDirection, _deltaTime * RotationSpeed * 1.5f).normalized;

                var dist = targetVector.magnitude + 0.2f;
                float timeToCatch = 0.0f;
                float catchDist = 0.0f;
                float targetCarriageSpeedInterpolateCoef = 0.0f;


                // With the train moving, the target speed is the train speed plus a catch-up term.
                // The term is added when behind the cell, subtracted when ahead, and fades as t
                // nears 1. Example: dist 4 (including the 0.2 margin) at 8 m/s gives 0.5 s to
                // catch and a catchDist of 2; at t = 0.5 the target is train speed plus 1.
                if (_trainSpeed > 1.0f)
                {
                    targetCarriageSpeedInterpolateCoef = _trainSpeed;
                    if (_speed > 0f)
                    {
                        timeToCatch = dist / _speed;
                    }

                    if (timeToCatch > 0f)
                    {
                        catchDist = dist * timeToCatch;
                    }

                    _targetSpeed = targetCarriageSpeedInterpolateCoef + catchDist * (1.0f - t) * (isOnRightSide ? 1.0f : -1.0f);
                }
                else
                {

                    // With the train almost stopped, a cell ahead is given up. Within the last 4
                    // units the speed eases from the lower limit toward 1.
                    if (isOnRightSide == false)
                        ReleaseTargetCell();
                    if (dist < 4)
                        targetCarriageSpeedInterpolateCoef = Mathf.Lerp(1f, _context.speedLimit.x * MilePerHourToMeterPerSec, tVector);
                    else
                        targetCarriageSpeedInterpolateCoef = _context.speedLimit.x * MilePerHourToMeterPerSec;

                    _targetSpeed = targetCarriageSpeedInterpolateCoef;
                }

                _speed = ProvideSpeed(_speed, _targetSpeed, _deltaTime);
                
            }
        };
        // To stay, the state needs a rider, a held cell, a train no faster than the upper limit,
        // and morale above the jump-in threshold. Any result other than JumpInside clears the
        // rider's warning and releases the claimed cell.
        state.Transition = () =>
        {
            EState nextState;

            if (_character == null)
                nextState = GetPriorityTransition(EState.RunAway);
            else if (_jumpInCell == null || _trainSpeed > _context.speedLimit.y * MilePerHourToMeterPerSec)
            {
                _closingPhase = 0;
                _jumpInPhase = 0;
                nextState = GetPriorityTransition(EState.Chase);
            }
            else if (_character.RelativeMorale > _character.GetRelativeMoraleToJumpIn(_speed, _context.speedLimit.y))
            {
                nextState = GetPriorityTransition(EState.JumpInside);
            }
            else
            {
                nextState = GetPriorityTransition(EState.Chase);
            }

            if (nextState != EState.JumpInside)
            {
                _jumpInPhase = 0;
                if (_character != null)
                    _character.WarningState = false;
                ReleaseTargetCell();
            }

            return nextState;
        };
        return state;
    }

    private Fsm<EState>.State CreateRunAwayState()
    {
        var state = new Fsm<EState>.State();
        state.StateId = EState.RunAway;
        state.Update = () =>
        {
            SeparateHorse();
            var carriage = Train.userTrain.SimpleNearestCarriage(Position);
            if (carriage != null)
            {
                var t = Position - carriage.Position;
                // Beyond maxRunawayDistance from the nearest carriage, the transport removes
                // itself from TransportManager and is destroyed. Otherwise it flees like Fright,
                // but at the upper limit.
                if (t.magnitude > _context.maxRunawayDistance)
                {
                    Singleton<TransportManager>.instance.Remove(this);
                    Destroy();
                }
                else
                {
                    var carriageToMe = Position - carriage.Position;
                    var forwardDirection = Vector3.Cross(carriage.Direction, Vector3.up).normalized;

                    var cross = Vector3.Dot(forwardDirection, carriageToMe.normalized);
                    var dir = (carriage.Position +
                               carriage.Direction * 50.0f +
                               ((cross < 0 ? -1 : 1) * forwardDirection * 50) -
                               Position).normalized;

                    Direction = Vector3.Lerp(Direction, dir, _deltaTime * RotationSpeed).normalized;

                    _speed = ProvideSpeed(_speed, _context.speedLimit.y * MilePerHourToMeterPerSec, _deltaTime);
                }
            }
        };
        // Free space in the mini-game sends it to StandStill, whose transition always returns
        // StandStill.
        state.Transition = () =>
        {
            var mgm = Singleton<MiniGameManager>.instance;
            if (mgm != null && mgm.IsFreeSpace)
            {
                return EState.StandStill;
            }
            return GetPriorityTransition(EState.RunAway);
        };

        return state;
    }

    private Fsm<EState>.State CreateWayTrainOffState()
    {
        var state = new Fsm<EState>.State();
        state.StateId = EState.WayTrainOff;
        state.Enter = () =>
        {
            // Chooses once, on entry, the horizontal perpendicular that points from the nearest
            // carriage toward the transport.
            var carriage = Train.userTrain.SimpleNearestCarriage(Position);
            if (carriage != null)
            {
                var t = Position - carriage.Position;
                t.y = 0;
                var forwardDirection = Vector3.Cross(carriage.Direction, Vector3.up).normalized;
                var cross = Vector3.Dot(forwardDirection, t.normalized);
                _trainSideDirection = cross > 0 ? forwardDirection : forwardDirection * -1;
            }
        };
        state.Update = () =>
        {
            SeparateHorse();

            // Turns toward that side 2.5 times faster than normal. While heading away from the
            // carriage it aims for 80% of its current speed, so it slows on every such frame.
            Direction = Vector3.Lerp(Direction, _trainSideDirection, _deltaTime * RotationSpeed * 2.5f).normalized;

            var carriage = Train.userTrain.SimpleNearestCarriage(Position);
            if (carriage != null)
            {
                var t = Position - carriage.Position;
                t.y = 0;
                var isOfftrain = Vector3.Dot(t.normalized, Direction) > 0;
                if (isOfftrain)
                {
                    _speed = ProvideSpeed(_speed, _speed * 0.8f, _deltaTime);
                }
            }
        };
        state.Transition = () =>
        {
            // Returns to Chase without priority checks once the heading's dot with the chosen side
            // reaches 0.85 (about 32 degrees).
            return Vector3.Dot(Direction, _trainSideDirection) < 0.85f ? EState.WayTrainOff : EState.Chase;
        };
        return state;
    }

    private Fsm<EState>.State CreateStandStillState()
    {
        var state = new Fsm<EState>.State();
        state.StateId = EState.StandStill;
        state.Update = () =>
        {
            // Decelerates during the first second, then stops dead and holds Rear, which Update
            // keeps instead of deriving a state from speed.
            if (fsm.TimeInState > 1)
            {
                _speed = 0;
                PrimaryState = BaseState.Factory.Rear;
            }
            else
            {
                _speed = ProvideSpeed(_speed, 0, _deltaTime);
            }
        };
        state.Transition = () =>
        {
            return EState.StandStill;
        };
        return state;
    }

    private Fsm<EState>.State CreateAvoidObstacleState()
    {
        var state = new Fsm<EState>.State();
        state.StateId = EState.AvoidObstacle;
        state.Enter = () =>
        {
            // The four points lie at half the box's horizontal extents from its centre, at the
            // transport's height, listed in a ring so that neighbouring indices are adjacent
            // points.
            var tcCenter = new Vector3(_obstacle.bounds.center.x, Position.y, _obstacle.bounds.center.z);
            var ext1 = new Vector3(_obstacle.bounds.extents.x, 0f, _obstacle.bounds.extents.z);
            var ext2 = new Vector3(-ext1.x, 0f, ext1.z);
            ext1 = ext1 * 0.5f;
            ext2 = ext2 * 0.5f;

            // 0 is forward direction
            // go in clockwise direction
            Vector3[] pts =
            {
                (tcCenter - ext1), // backward-left
                (tcCenter + ext2), // forward-left
                (tcCenter + ext1), // forward-right
                (tcCenter - ext2) // backward-right
            };

            // Go through obstacle
            _detour.Clear();

            // idx ends as the nearest point and diagIdx as the second nearest.
            var minPoint = Position;
            var diagMinPoint = Position;
            var minDistance = float.MaxValue;
            var idx = -1;
            var diagIdx = -1;

            for (var i = 0; i < pts.Length; ++i)
            {
                var p = pts[i];
                p.y = Railroad.RailroadYOffset;
                pts[i] = p;
                var dist = (p - Position).magnitude;
                if (dist < minDistance)
                {
                    minPoint = p;
                    idx = i;
                    minDistance = dist;
                }
            }

            minDistance = float.MaxValue;
            for (var i = 0; i < pts.Length; ++i)
            {
                var dist = (pts[i] - Position).magnitude;
                if (dist < minDistance && i != idx)
                {
                    diagMinPoint = pts[i];
                    diagIdx = i;
                    minDistance = dist;
                }
            }

            // Each candidate route is the distance to the candidate plus the edge to one of its
            // ring neighbours. That neighbour is the next index, wrapping 3 to 0, unless it is the
            // other candidate, in which case the previous index is used. Example: idx 0 and
            // diagIdx 1 make route one use point 3, while route two, from point 1, uses point 2.
            // The shorter route's two points become the detour.
            var directDist = (minPoint - Position).magnitude;
            var xIdx = idx + 1;
            if (xIdx == 4)
                xIdx = 0;

            var xIdx1 = idx - 1;
            if (xIdx1 == -1)
                xIdx1 = 3;

            var xPrevIdx = xIdx != diagIdx ? xIdx : xIdx1;
            directDist += (pts[xPrevIdx] - pts[idx]).magnitude;

            var diagDist = (diagMinPoint - Position).magnitude;
            var diagXIdx = diagIdx + 1;
            if (diagXIdx == 4)
                diagXIdx = 0;

            var diagXIdx1 = diagIdx - 1;
            if (diagXIdx1 == -1)
                diagXIdx1 = 3;

            var diagXPrevIdx = diagXIdx != idx ? diagXIdx : diagXIdx1;
            diagDist += (pts[diagXPrevIdx] - pts[diagIdx]).magnitude;

            if (directDist < diagDist)
            {
                _detour.Add(minPoint);
                _detour.Add(pts[xPrevIdx]);
            }
            else
            {
                _detour.Add(diagMinPoint);
                _detour.Add(pts[diagXPrevIdx]);
            }

            // Starts on the first waypoint and records its distance for the progress test in
            // Transition.
            _destination = _detour[0];
            _detourIdx = 0;
            _distanceToDestination = (_destination - Position).magnitude;
        };
        state.Leave = () =>
        {
            // HorseRails is dereferenced here, so it needs a value before the state is left.
            // Clearing _obstacle lets the next obstacle raycast run.
            HorseRails.entity = this;

            _obstacle = null;
        };
        state.Update = () =>
        {
            SeparateHorse();

            var toTarget = _destination - Position;
            var direction = toTarget.normalized;
            // Speed keeps whatever _targetSpeed the previous state left behind.
            _speed = ProvideSpeed(_speed, _targetSpeed, _deltaTime);
            Direction = Vector3.Lerp(Direction, direction, _deltaTime * RotationSpeed).normalized;
            // Every waypoint and the destination are shifted back by the train's travel this
            // frame.
            var trainVelocity = _trainDirection * _trainSpeed * _deltaTime;
            for (var i = 0; i < _detour.Count; ++i)
            {
                _detour[i] -= trainVelocity;
            }
            _destination -= trainVelocity;
        };
        state.Transition = () =>
        {
            // Stays on a waypoint while it is more than 0.5 away and the distance is not growing;
            // a growing distance counts as arrival. Then it advances to the next waypoint, and
            // after the last it goes to Chase through the priority checks.
            var toDestination = _destination - Position;
            var dist = toDestination.magnitude;

            if (dist > 0.5f)
            {
                if (dist <= _distanceToDestination)
                {
                    _distanceToDestination = dist;
                    return EState.AvoidObstacle;
                }
            }

            if (_detourIdx < _detour.Count - 1)
            {
                _destination = _detour[++_detourIdx];
                _distanceToDestination = (_destination - Position).magnitude;
                return EState.AvoidObstacle;
            }
            
            return GetPriorityTransition(EState.Chase);
            
        };
        return state;
    }

    private Fsm<EState> CreateFsm()
    {
        // All eleven states are registered, and the machine starts in Chase.
        var states = new List<Fsm<EState>.State>
        {
            CreateChaseState(),
            CreateGunfightState(),
            CreateStunState(),
            CreateRearingState(),
            CreateFrightState(),
            CreateJumpInState(),
            CreateAvoidTrainState(),
            CreateRunAwayState(),
            CreateWayTrainOffState(),
            CreateStandStillState(),
            CreateAvoidObstacleState()
        };

        var stateMachine = new Fsm<EState>(states, EState.Chase);

        return stateMachine;
    }

    /// <summary>
    /// Fails for an unknown node name or an occupied slot. On success the character is placed at
    /// the slot offset, faces with the transport and is parented to this Id, so the Position and
    /// Direction setters move it afterwards.
    /// </summary>
    public bool AttachCharacter(Character character, string nodeName)
    {
        Slot slot;
        if (!_slots.TryGetValue(nodeName, out slot))
        {
            return false;
        }

        if (slot.isOccupied)
        {
            return false;
        }

        slot.characterId = character.Id;
        slot.isOccupied = true;

        character.Position = Position + slot.offset;
        character.Direction = Direction;
        character.ParentId = Id;
        character.SlotName = nodeName;
        character.TransportAttackSector = slot.attackSector;

        return true;
    }

    /// <summary>
    /// Detaches only the character recorded in its slot; it is unparented and dropped at the
    /// transport's position.
    /// </summary>
    public void DetachCharacter(Character character)
    {
        Slot slot;
        if (!_slots.TryGetValue(character.SlotName, out slot))
        {
            return;
        }

        if (!slot.isOccupied || slot.characterId != character.Id)
        {
            return;
        }

        slot.isOccupied = false;
        slot.characterId = -1;

        character.ParentId = -1;
        character.Position = Position;
    }

    public object Parent
    {
        get { return this; }
    }

    public float NormalizedDistToTrain
    {
        get
        {
            var train = Train.userTrain;
            // Distance to the train, scaled so that 20 units reads as 1.
            return Mathf.Sqrt(train.SqrDistanceTo(Position)) / 20.0f;
        }
    }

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

    /// <summary>
    /// Passes damage to the rider at half strength, e.g. 30 becomes 15. The transport's own Hp is
    /// not changed here, and without a rider the hit has no effect.
    /// </summary>
    public void AcceptDamage(float damage, bool isCritical, Vector3 contactPoint = new Vector3(), ExpReceiver receiver = null)
    {
        if (_character != null)
            _character.AcceptDamage(damage / 2f, isCritical, contactPoint, receiver);
    }

    public void Evade()
    {
    }

    private void OnStateChanged(BaseState newState, BaseState oldState)
    {
        // Entering Rear propagates the Rear state to the character in every occupied slot.
        if (newState == BaseState.Factory.Rear)
        {
            foreach (var pair in _slots)
            {
                if (pair.Value.isOccupied)
                {
                    var character = Singleton<CharacterManager>.instance.GetById(pair.Value.characterId);
                    character.PrimaryState = BaseState.Factory.Rear;
                }
            }
        }
    }

    public override void Update(float dTime)
    {
        // The rider is refreshed first so that states see a dead or dying rider as null this
        // frame.
        var characters = Singleton<CharacterManager>.instance.Entities(Id);
        _character = characters.Count == 0
            ? null
            : (characters[0].IsPreparingToDeath ? null : characters[0]);

        if (FrightTime > 0f)
        {
            FrightTime -= dTime;
        }

        // Without a train, the speed reading drops to 0 while the direction and distance readings
        // keep their last values.
        if (Train.userTrain != null)
        {
            if (Train.userTrain.Locomotive != null)
            {
                var locomotive = Train.userTrain.Locomotive;
                _trainSpeed = MathHelper.RoundAndFloor(locomotive.Speed, 2);
                _trainDirection = locomotive.Direction;
                _meToTrainVector = locomotive.Position - Position;
            }

            if (Train.userTrain.LastCarriage != null)
            {
                DistanceToLocomotive = (Train.userTrain.LastCarriage.Position - Position).magnitude;
            }
        }
        else
        {
            _trainSpeed = 0f;
        }

        // The target point lies _targetAlong units along the carriage from its centre and
        // _targetRadius units sideways, on the side the transport currently occupies.
        // _targetPositionOpposite is its mirror across the carriage, used by SwapIfImpacted.
        if (_targetCarriage != null)
        {
            var toTarget = Position - _targetCarriage.Position;
            var toTargetRight = Vector3.Cross(_targetCarriage.Direction, Vector3.up).normalized;
            var cross = Vector3.Dot(toTargetRight, toTarget.normalized);
            IsOnRightSideToTrain = cross < 0f;
            _targetPosition = _targetCarriage.Position + _targetCarriage.Direction * _targetAlong - toTargetRight * _targetRadius;
            _targetPositionOpposite = _targetCarriage.Position + _targetCarriage.Direction * _targetAlong + toTargetRight * _targetRadius;
            if (!IsOnRightSideToTrain)
            {
                SwapVectors(ref _targetPosition, ref _targetPositionOpposite);
            }
            _targetPosition.y = Railroad.RailroadYOffset;
        }

        // Example: rotationSpeed 2, an upper limit of 10 m/s and a _speed of 5 give 4, which is
        // clamped to 2.
        RotationSpeed = Mathf.Clamp(_context.rotationSpeed * _context.speedLimit.y * MilePerHourToMeterPerSec / (_speed),
            0, _context.rotationSpeed);

        _deltaTime = dTime;

        // The state runs before the movement step, so this frame's new speed and heading are
        // applied at once.
        fsm.Update(dTime);

        Position += Direction * _speed * dTime;
        // While Rear is set, the speed-based animation state is not applied; Rear persists until
        // other code assigns a different PrimaryState, as the Rearing transition does.
        if (PrimaryState == BaseState.Factory.Rear)
        {
            _animationSpeed = 1f;
        }
        else
        {
            PrimaryState = GetStateBySpeed(_speed);
        }
    }

    /// <summary>
    /// Speed bands in metres per second, built from thresholds given in miles per hour: up to 0.05
    /// is idle, up to the max trot speed is walk, up to the min gallop speed is trot, and above
    /// that is run. Example: trot 5 mph (2.235 m/s) and gallop 15 mph (6.706 m/s) make 4 m/s a
    /// trot.
    /// </summary>
    private BaseState GetStateBySpeed(float speed)
    {
        var maxTrotSpeed = BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.horseMaxTrotSpeed * MilePerHourToMeterPerSec;
        var minGallopSpeed = BaseSpecialModifiers<SpecialModifiers, SpecialModifiersContextHolder, SpecialModifiersContext>.Context.horseMinGallopSpeed * MilePerHourToMeterPerSec;

        _animationSpeed = 1f;

        if (speed <= 0.05f)
        {
            return BaseState.Factory.Idle;
        }

        if (speed > 0.05f && speed <= maxTrotSpeed)
        {
            return BaseState.Factory.Walk;
        }

        if (speed > maxTrotSpeed && speed <= minGallopSpeed)
        {
            return BaseState.Factory.Trot;
        }

        if (speed > minGallopSpeed)
        {
            return BaseState.Factory.Run;
        }

        return BaseState.Factory.Idle;
    }

    public bool IsRiderCanJumpIn()
    {
        // Allowed only with the train at or below maxTrainSpeedToJumpIn, the JumpInside state
        // active in closing phase 2, and a claimed cell.
        if (_trainSpeed > _context.maxTrainSpeedToJumpIn)
        {
            return false;
        }

        if (fsm.GetStateId() != EState.JumpInside)
        {
            return false;
        }

        if (_closingPhase != 2)
        {
            return false;
        }

        if (_jumpInCell == null)
        {
            return false;
        }

        return true;
    }

    private bool HorseCanStartJumpInState()
    {
        // Refuses when any of these hold: rider morale is below the jump-in threshold, the train
        // is too fast, or speeds differ by more than 5 while the train exceeds 3. It also refuses
        // when no unclaimed cell exists, the cell lies beyond middleZoneDistance, or, with the
        // train moving, the heading is more than 30 degrees off the carriage. Without a rider the
        // morale check is skipped.
        if (_character != null)
            if (_character.RelativeMorale <
                _character.GetRelativeMoraleToJumpIn(_speed, _context.speedLimit.y))
                return false;

        if (_trainSpeed > _context.maxTrainSpeedToJumpIn)
        {
            return false;
        }

        if (Mathf.Abs(_trainSpeed - _speed) > 5.0f && _trainSpeed > 3.0f)
        {
            return false;
        }

        Carriage targetCarriage;
        
        var targetCell = Train.userTrain.FindRiderSpawnPoint(Position, Direction, out targetCarriage, true, true);
        if (targetCell == null || AllTargetCells.ContainsValue(targetCell))
        {
            return false;
        }

        var dist = (targetCell.Position - Position).magnitude;
        if (dist > _context.middleZoneDistance)
        {
            return false;
        }

        if (_trainSpeed > 0.1f)
        {
            var dif = Mathf.Abs(Vector3.Angle(targetCarriage.Direction, Direction));
            if (dif > 30f)
            {
                return false;
            }
        }

        return true;
    }

    private void SeparateHorse()
    {
        // Averages the offsets to other transports within separationDistance, scales the result by
        // speed * dt, smooths it over time, and moves away by it on the ground plane. Example: one
        // neighbour 2 units ahead at 5 m/s and dt 0.02 gives a raw push of 0.2, of which a
        // fraction dt reaches _separation this frame. With no neighbours the push decays toward
        // zero.
        var transports = Singleton<TransportManager>.instance.Entities();
        var velocity = Vector3.zero;
        var n = 0;
        foreach (var a in transports)
        {
            if (a != this)
            {
                var v = (a.Position - Position);
                if (v.magnitude < _context.separationDistance)
                {
                    velocity += v;
                    n++;
                }
            }
        }
        if (n > 0)
        {
            velocity /= n;
            velocity *= _speed * _deltaTime;
        }
        _separation = Vector3.Lerp(_separation, velocity, _deltaTime);
        _separation.y = 0.0f;

        Position -= _separation;
    }

    private void SwapIfImpacted()
    {
        // If the straight line to the target crosses any carriage (with a margin of 2), the target
        // switches to the mirrored point on the other side.
        var toTargetPosition = (_targetPosition - Position);
        var toTargetPositionDist = toTargetPosition.magnitude;
        var toTargetPositionDir = toTargetPosition.normalized;

        for (var i = 0; i < Train.userTrain.CarriagesCount; ++i)
        {
            var carriage = Train.userTrain.GetCarriage(i);
            if (carriage.Intersects(Position, toTargetPositionDir, toTargetPositionDist, 2.0f))
            {
                SwapVectors(ref _targetPosition, ref _targetPositionOpposite);
                break;
            }
        }
    }

    /// <summary>
    /// True when a ray of the given length along dir, from the current position, hits any carriage.
    /// </summary>
    private bool IsImpactingTrain(Vector3 dir, float distance = 2.0f)
    {
        var carriages = Train.userTrain.Carriages;

        foreach (var c in carriages)
        {
            if (c.Intersects(Position, dir, distance, 0f))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A carriage within currentSpeed units ahead forces the target to zero. Acceleration is the
    /// context value per second, and braking is three times faster. Within 25 units of free space,
    /// the result ignores the target and scales the speed captured on the first such frame, e.g. 10
    /// captured with 12.5 units left gives 5. Otherwise the result stays within 0 and the upper
    /// limit.
    /// </summary>
    private float ProvideSpeed(float currentSpeed, float targetSpeed, float dt)
    {
        if (IsImpactingTrain(Direction, currentSpeed))
        {
            targetSpeed = 0;
        }

        float diff = currentSpeed < targetSpeed ? _context.acceleration * dt : -_context.acceleration * dt*3;
        var dist = DistanceToFreeSpace();
        if (dist < 25)
        {
            if (MathHelper.IsZero(_horseFSStartSpeed))
            {
                _horseFSStartSpeed = currentSpeed;
            }

            return _horseFSStartSpeed * dist / 25f;
        }

        return Mathf.Clamp(currentSpeed + diff, 0f, _context.speedLimit.y * MilePerHourToMeterPerSec);
    }

    private bool ProvideNextTargetPosition()
    {
        // Without a train, locomotive or rider, the target is left unchanged and no wrap is
        // reported.
        if (Train.userTrain == null || Train.userTrain.Locomotive == null || _character == null)
        {
            return false;
        }

        var fromFrontToRight = false;

        int carriageIndex;

        // Moves the target toward the front by picking a random carriage below the current one.
        // int Random.Range excludes its upper bound, so from index 4 the pick is 0, 1 or 2. At
        // index 0, or at the start (-1), it wraps to the last carriage and reports true.
        if (_targetCarriageIndex > 0)
        {
            carriageIndex = UnityEngine.Random.Range(0, _targetCarriageIndex - 1);
        }
        else
        {
            carriageIndex = Train.userTrain.CarriagesCount - 1;
            fromFrontToRight = true;
        }

        carriageIndex = Mathf.Clamp(carriageIndex, 0, Train.userTrain.CarriagesCount - 1);

        // The front carriage draws its along-offset only from randomAlong.x to 0.
        _targetAlong = UnityEngine.Random.Range(_context.randomAlong.x,
            carriageIndex == 0 ? 0.0f : _context.randomAlong.y);

        // Low morale keeps the rider between the middle and far zones; otherwise between the close
        // and middle zones.
        _targetRadius = _character.RelativeMorale < _character.RiderMoraleFright
            ? UnityEngine.Random.Range(
                _context.middleZoneDistance,
                _context.farZoneDistance)
            : UnityEngine.Random.Range(
                _context.closeZoneDistance,
                _context.middleZoneDistance);

        _targetCarriage = Train.userTrain.GetCarriage(carriageIndex);
        _targetCarriageIndex = carriageIndex;

        return fromFrontToRight;
    }

    private void SwapVectors(ref Vector3 first, ref Vector3 second)
    {
        var swap = first;
        first = second;
        second = swap;
    }

    public Vector3 NormalizeNewPos(Vector3 pos, float dt)
    {
        // Splits the move into forward and sideways parts relative to the heading and caps the
        // sideways rate toward left at MaxSideSpeed; e.g. with dt 0.1 and MaxSideSpeed 3, the
        // sideways part is capped at 0.3 units.
        var v = (pos - Position);
        var dir = Direction;
        var left = new Vector3(dir.z, dir.y, -dir.x);
        var normDist = Vector3.Dot(dir, v);
        var normSide = Vector3.Dot(left, v);

        if (normSide / dt > MaxSideSpeed)
        {
            normSide = MaxSideSpeed * dt;
        }

        return Position + normDist * dir + normSide * left;
    }

    public override void Destroy()
    {
        // Riders still parented here are dropped from the GOAP planner and the whistle callback is
        // removed. Then every character under this parent is removed from the manager and
        // destroyed before the base cleanup.
        foreach (var s in _slots)
        {
            var character = Singleton<CharacterManager>.instance.GetById(s.Value.characterId);
            if (character != null && character.ParentId == Id)
            {
                Singleton<GOAP.Planner>.instance.Remove(character);
            }
        }

        if (Train.userTrain != null && Train.userTrain.Locomotive != null)
            Train.userTrain.Locomotive.Engine.Whistle.RemoveAction(OnTrainWhistle);

        var characters = Singleton<CharacterManager>.instance.RemoveForParent(Id);
        characters.ForEach(delegate(Character character)
        {
            character.Destroy();
        });

        base.Destroy();
    }

    /// <summary>
    /// The explicit IAttackable members expose the same Id and ParentId as the model.
    /// </summary>
    int IAttackable.Id
    {
        get { return Id; }
    }

    int IAttackable.ParentId
    {
        get { return ParentId; }
    }
}
