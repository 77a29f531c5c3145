/*
 * Drives a station NPC that wanders between waypoints, turns toward the main camera when clicked,
 * plays ambient speech and pulses a child named Exclamation. Start registers it in the scene's
 * npcList and finds the animator and waypoints. It builds the state machine only when waypoints
 * exist, and it makes the character clickable only when it carries a Conversation component. Each
 * Update ticks the state machine, the chatterbox and the pulse. The states cycle Idle,
 * RotateToTarget, WalkToWaypoint, RotateAfterPointReach and back to Idle; OnClick sets
 * _inConversation, which pulls the machine into Conversating until the person dialog closes.
 */
using System.Collections.Generic;
using UnityEngine;
using GOAP;
using JetBrains.Annotations;

/// <summary>
/// Скрипт, ответственный за отображение анимированной модели NPC, в локации.
/// Создает FSM, на основе переменных скрипта.
/// </summary>
public class CharacterLobbyView : 
    MonoBehaviour, 
    IHoverable, 
    ICoursable,
    IDirectionProvider,
    IMovable, 
    IPositionProvider
{
    #region Animation layers

    /// <summary>
    /// Hashes of the layer names, used only as keys to tell the layers apart; Start turns them into
    /// real layer indices with GetLayerIndex.
    /// </summary>
    private readonly int _primaryLayer = Animator.StringToHash("PrimaryLayer");
    private readonly int _bigManLayer = Animator.StringToHash("BigManLayer");
    private readonly int _womanLayer = Animator.StringToHash("WomanLayer");

    #endregion

    private const string ActorMarkerPrefabPath = "UI/ActorMarker";

    #region NPC Animation States

    public enum ECharacterLobbyState
    {
        Idle,
        RotateToTarget,
        WalkToWaypoint,
        RotateAfterPointReach,
        RunAway,

        Conversating
    }

    #endregion

    private Transform _cachedTransform;
    private Animator _animator;

    public GameObject wayPointsRoot;
    /// <summary>
    /// Children of wayPointsRoot found by the name WP; this stays null when no root is set.
    /// </summary>
    private Transform[] _wayPoins;
    private Vector3 _waypointPosition;
    private Vector3 _waypointDirection;

    public float moveSpeed = 2.5f;
    public float rotateSpeed = 180f;

    private GameObject _actorMarker;

    public ECharacterType characterType;

    /// <summary>
    /// Seconds spent in Idle before the first walk may begin; idleMinTimer and idleMaxTimer bound
    /// the random pause drawn after each walk.
    /// </summary>
    public float startTimer;

    public float idleMinTimer;

    public float idleMaxTimer;
    private float _idleTimer;

    /// <summary>
    /// _timer counts idle time toward _idleTimer, and _startTimer counts toward startTimer,
    /// stopping once startTimer is reached.
    /// </summary>
    private float _timer;
    private float _startTimer;
    private bool _isStarted;

    private FixedTarget _target;
    private DirectionTarget _directionTarget;
    /// <summary>
    /// Per-frame budgets passed by ref to Advance; a positive value left after the call is what the
    /// transitions take as the move or turn being done.
    /// </summary>
    private float _moveResult;
    private float _rotateResult;

    private Fsm<ECharacterLobbyState> _fsm;
    
    // Speech
    public ChatterboxView.ChatterboxContext speech;
    private ChatterboxView _chatterbox;
    public bool clickToTalk;

    private bool _readyToTalk;
    private bool _inConversation;
    
    // FSM
    private Fsm<ECharacterLobbyState> CreateFsm()
    {
        var idleState = new Fsm<ECharacterLobbyState>.State
        {
            StateId = ECharacterLobbyState.Idle,
            Update = () =>
            {
                _animator.SetBool("Move", false);
            },
            Transition = () =>
            {
                // Both clocks advance only while the machine is in Idle, so the start delay is
                // measured in Idle time.
                _isStarted = _startTimer >= startTimer;

                // _idleTimer starts at 0, so the first walk is chosen one frame after _timer first
                // grows; with startTimer 3, about three seconds pass and the next frame picks a
                // waypoint.
                if (_timer > _idleTimer)
                {
                    _timer = 0f;
                    
                    // The int overload of Random.Range excludes its upper bound, so any index can
                    // come up, including the waypoint just reached.
                    var wayPoint = _wayPoins[Random.Range(0, _wayPoins.Length)];
                    _waypointPosition = wayPoint.position;
                    _waypointDirection = wayPoint.forward;

                    _target = FixedTarget.Instantiate(this, _waypointPosition);
                    _directionTarget = new DirectionTarget(this, _target, 2f);
                    return ECharacterLobbyState.RotateToTarget;
                }

                if (_isStarted)
                {
                    _timer += Time.deltaTime;
                }
                else
                {
                    _startTimer += Time.deltaTime;
                }

                // A due walk is checked first, so in that frame a click still leads to
                // RotateToTarget, which then moves on to Conversating.
                if (_inConversation)
                {
                    return ECharacterLobbyState.Conversating;
                }

                return ECharacterLobbyState.Idle;
            }
        };

        var rotateToTargetState = new Fsm<ECharacterLobbyState>.State
        {
            StateId = ECharacterLobbyState.RotateToTarget,
            Update = () =>
            {
                _animator.SetBool("Move", false);
                // With rotateSpeed 180 and a 0.02 s frame the budget is 3.6; any part of it that
                // Advance leaves moves the machine on to WalkToWaypoint.
                _rotateResult = Time.deltaTime * rotateSpeed;
                _cachedTransform.forward = _directionTarget.Advance(ref _rotateResult);
            },
            Transition = () => _rotateResult > 0f
                ? ECharacterLobbyState.WalkToWaypoint
                : _inConversation
                    ? ECharacterLobbyState.Conversating
                    : ECharacterLobbyState.RotateToTarget
        };

        var rotateAfterPointReachState = new Fsm<ECharacterLobbyState>.State
        {
            StateId = ECharacterLobbyState.RotateAfterPointReach,
            Enter = () =>
            {
                // A point one unit ahead of the waypoint along its forward vector is used, so the
                // character turns to face the waypoint's direction.
                _target = FixedTarget.Instantiate(this, _waypointPosition + _waypointDirection);
                _directionTarget = new DirectionTarget(this, _target, 2f);
            },
            Update = () =>
            {
                _animator.SetBool("Move", false);
                _rotateResult = Time.deltaTime * rotateSpeed;
                _cachedTransform.forward = _directionTarget.Advance(ref _rotateResult);
            },
            Transition = () => _rotateResult > 0f
                ? ECharacterLobbyState.Idle
                : _inConversation
                    ? ECharacterLobbyState.Conversating
                    : ECharacterLobbyState.RotateAfterPointReach
        };

        var walkState = new Fsm<ECharacterLobbyState>.State
        {
            StateId = ECharacterLobbyState.WalkToWaypoint,
            Update = () =>
            {
                _animator.SetBool("Move", true);
                // At moveSpeed 2.5 a 0.02 s frame gives a 0.05 budget; with a zero delta Advance
                // is skipped and the state holds.
                _moveResult = Time.deltaTime * moveSpeed;
                if (_moveResult > 0f)
                {
                    _cachedTransform.position = _target.Advance(ref _moveResult);
                }
            },
            Transition = () =>
            {
                if (_moveResult > 0f)
                {
                    // The pause before the next walk is drawn on arrival, anywhere between
                    // idleMinTimer and idleMaxTimer.
                    _idleTimer = Random.Range(idleMinTimer, idleMaxTimer);
                    return ECharacterLobbyState.RotateAfterPointReach;
                }

                if (_inConversation)
                {
                    return ECharacterLobbyState.Conversating;
                }

                return ECharacterLobbyState.WalkToWaypoint;
            }
        };

        // Entered from any other state while _inConversation is set, and always left for Idle, so
        // an unfinished walk or turn is dropped and a new waypoint is picked later.
        var conversation = new Fsm<ECharacterLobbyState>.State
        {
            StateId = ECharacterLobbyState.Conversating,
            Enter = () =>
            {
                // Vector3 is a value type, so the target keeps the camera position from the moment
                // of entry even if the camera moves.
                _target = FixedTarget.Instantiate(this, Camera.main.transform.position);
                _directionTarget = new DirectionTarget(this, _target, 2f);
            },
            Update = () =>
            {
                _animator.SetBool("Move", false);
                _rotateResult = Time.deltaTime * rotateSpeed;
                _cachedTransform.forward = _directionTarget.Advance(ref _rotateResult);
                // The conversation lasts as long as the dialog the click opened is shown.
                _inConversation = UIManager.instance.PersonDialog.IsActive;
            },
            Transition = () => _inConversation
                ? ECharacterLobbyState.Conversating
                : ECharacterLobbyState.Idle
        };

        var states = new List<Fsm<ECharacterLobbyState>.State>
        {
            idleState,
            rotateToTargetState,
            rotateAfterPointReachState,
            walkState,
            conversation
        };

        // The machine starts in Idle. RotateToTarget and WalkToWaypoint have no Enter hook because
        // Idle's transition already set _target and _directionTarget for them.
        return new Fsm<ECharacterLobbyState>(states, ECharacterLobbyState.Idle);
    }
    
    [UsedImplicitly]
    private void Start()
    {
        BaseGameScene<StationSceneController>.instance.npcList.Add(this);

        // Without clickToTalk the speech runs at once; with it, the speech waits for OnClick.
        _readyToTalk = !clickToTalk;
        _chatterbox = new ChatterboxView(speech, transform);
        
        _cachedTransform = transform;

        _actorMarker = Instantiate(Preloader.LoadGameObject(ActorMarkerPrefabPath));
        _actorMarker.transform.SetParent(_cachedTransform);
        // The marker sits 0.03 above the character's origin, and Update shows it only while
        // realtime shadows are off.
        _actorMarker.transform.localPosition = new Vector3(0f, 0.03f, 0f);
        
        if (wayPointsRoot != null)
        {
            _wayPoins = wayPointsRoot.transform.GetTransformsInChildren("WP");
        }

        // Inactive children are searched too, and the first animator found is used.
        var animators = _cachedTransform.GetComponentsInChildren<Animator>(true);
        if (animators != null && animators.Length > 0)
        {
            _animator = animators[0];
            var layer = GetAnimationLayer(characterType);
            if (layer != _primaryLayer)
            {
                // A mapped type has its hash turned into a layer index. For a type
                // GetAnimationLayer does not map, 0 comes back and is used directly as index 0,
                // which gets weight 1. Normal characters keep the controller's own weights.
                var layerIndex = layer == _womanLayer
                    ? _animator.GetLayerIndex("WomanLayer")
                    : layer == _bigManLayer
                        ? _animator.GetLayerIndex("BigManLayer")
                        : layer;
                _animator.SetLayerWeight(layerIndex, 1f);
            }
        }

        // A character without waypoints gets no state machine and stands still.
        if (_wayPoins != null && _wayPoins.Length > 0)
        {
            var wayPoint = _wayPoins[Random.Range(0, _wayPoins.Length)];
            _waypointPosition = wayPoint.position;
            _waypointDirection = wayPoint.forward;

            _fsm = CreateFsm();
        }
        
        // The tap calls OnClick, hovering goes through the IHoverable members, and the object
        // moves to the Clickable layer so it can be picked.
        if (_cachedTransform.GetComponent<Conversation>() != null)
        {
            var tappable = _cachedTransform.gameObject.AddComponent<TappableHolder>();
            tappable.visitableItem = new ButtonController(OnClick);
            tappable.hoverableItem = this;
            gameObject.layer = LayerMask.NameToLayer("Clickable");
        }

        characterStationSignal = new CharacterStationSignal(transform);
    }

    private int GetAnimationLayer(ECharacterType type)
    {
        switch (type)
        {
            case ECharacterType.Normal:
                return _primaryLayer;
            case ECharacterType.Woman:
                return _womanLayer;
            case ECharacterType.Bigman:
                return _bigManLayer;
            default:
                return 0;
        }
    }

    bool _isDestroyed;

    //Finite State Machine to run
    [UsedImplicitly]
    private void Update()
    {
        // SetActive is called only when the marker's state differs from the option, not on every
        // frame.
        if (_actorMarker.activeSelf != !Options.UseRealtimeShadows) _actorMarker.SetActive(!Options.UseRealtimeShadows);

        var dt = Time.deltaTime;

        if (_fsm != null)
        {
            // calling fsm.Update() is crucial, so *DON'T DELETE THIS*!!!
            _fsm.Update(dt);
        }
        // With clickToTalk, _readyToTalk stays true only while the chatterbox reports it is
        // working, so speech updates stop until the next click restarts them.
        if (_readyToTalk && _chatterbox != null)
        {
            _chatterbox.Update(dt);
            if (clickToTalk)
            {
                _readyToTalk = _chatterbox.IsWorking();
            }
        }

        if (characterStationSignal != null)
        {
            characterStationSignal.Update();
        }
    }

    /// <summary>
    /// Pulses the scale of a child named Exclamation, when one exists, on a 1.5 second timer;
    /// without that child Update returns at once.
    /// </summary>
    private class CharacterStationSignal
    {
        private readonly Vector3 _localScale;
        private readonly Transform _stationSignalTransform;
        private readonly Timer _stationSignalTimer;

        public CharacterStationSignal(Transform rootTransform)
        {
            _stationSignalTransform = rootTransform.GetTransformInChildren("Exclamation");

            if (_stationSignalTransform)
            {
                // The world scale at creation becomes the base size, which is later written as
                // local scale.
                _localScale = _stationSignalTransform.lossyScale;

                _stationSignalTimer = new Timer(1.5f, true)
                {
                    Enable = true
                };
            }
        }

        public void Update()
        {
            if (_stationSignalTransform == null) return;

            _stationSignalTimer.Update(Time.deltaTime);

            var progress = _stationSignalTimer.Progress;
            
            // Height falls from 1.5 at progress 0 to 1.25 at 0.5 and rises back to 1.5 at 1; with
            // base (1,1,1) and progress 0.2, height is 1.4 and the result is (1.4, 0.7, 1.4) after
            // y is halved.
            var height = progress > 0.5f
                ? 1f + 0.5f * progress
                : 1f + 0.5f * (1f - progress);

            var localScale = _localScale * height;
            localScale.y /= 2f;

            _stationSignalTransform.localScale = localScale;
        }
    }


    void OnClick()
    {
        // A click restarts speech even for clickToTalk characters, and it opens the dialog only
        // when a Conversation component is present.
        _readyToTalk = true;
        _chatterbox.Restart();
        var readyConversations = GetComponent<Conversation>();
        if (readyConversations != null)
        {
            // Cleared by the Conversating state once the dialog is closed.
            _inConversation = true;
            UIManager.instance.PersonDialog.Show(readyConversations);
        }
    }

    /// <summary>
    /// The waypoint and camera targets are built with this object, and these members expose its
    /// transform through the movement and position interfaces.
    /// </summary>
    public void SetPosition(Vector3 position)
    {
        transform.position = position;
    }

    public void SetDirection(Vector3 direction)
    {
        transform.forward = direction;
    }

    public Vector3 Position { get { return transform.position; } }   
    public Vector3 Direction { get { return transform.forward; } }

    /// <summary>
    /// Destroy(this) here resolves to Unity's Object.Destroy and removes only this component; the
    /// flag lets the later OnDestroy skip a second cleanup.
    /// </summary>
    public void Destroy()
    {
        _isDestroyed = true;
        _target = null;
        characterStationSignal = null;
        if (_chatterbox != null)
        {
            _chatterbox.Destroy();
        }

        _fsm = null;
        Destroy(this);
    }

    [UsedImplicitly]
    private void OnDestroy()
    {
        // When Unity destroys the object without Destroy having been called, cleanup runs from
        // here.
        if (!_isDestroyed)
        {
            Destroy();
        }
    }

    #region IHoverable

    private CharacterStationSignal characterStationSignal;
    /// <summary>
    /// Each hover call is passed back to the visitor together with this character, so the visitor
    /// decides the response.
    /// </summary>
    public void HoverStart(IHoverVisitor visitor)
    {
        visitor.HoverStart(this);
    }

    public void Hover(IHoverVisitor visitor, InputOptions options)
    {
        visitor.Hover(this);
    }

    public void HoverEnd(IHoverVisitor visitor)
    {
        visitor.HoverEnd(this);
    }

    #endregion

}
