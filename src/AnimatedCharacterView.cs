/*
 * Drives a character's Animator, hand-held tool objects and action sounds from state changes on a
 * Character model. The constructor subscribes to three model events, takes the first child
 * Animator, spawns tool prefabs under the hands and loads sounds; OnDestroy must later remove
 * those subscriptions and destroy the sounds. A primary state change is dispatched to this class's
 * Visit overloads, which write animator bools, triggers and floats. A distinct primary change goes
 * to the nested ToolStateVisitor to choose the visible tool and weapon, and a secondary change
 * goes to a SecondaryStateVisitor. Update must run every frame to blend the sitting and rider
 * layers, feed aiming and rider speed, move a turret rammer and pick the weapon hand, while the
 * public On... methods are called from outside to mark moments such as a finished coal dig or
 * reload.
 */
using System;
using UnityEngine;

/// <summary>
/// The Visit overloads write to _characterAnimator without null checks; within this class they are
/// reached only through Accept calls gated by AnimatorIsReady.
/// </summary>
public class AnimatedCharacterView : BaseStateVisitor
{
    /// <summary>
    /// Turret whose rammer follows the left hand bone in Update; set by OnStartReload or
    /// OnCannonBallInjected and cleared by OnReloadComplete, which many Visit overloads call first.
    /// </summary>
    private TurretView _operatedTurret;
    /// <summary>
    /// First Animator found under the view in the constructor, inactive children included; stays
    /// null when there is none, which keeps AnimatorIsReady false.
    /// </summary>
    private readonly Animator _characterAnimator;
    private readonly Transform _transform;
    private readonly CharacterView _characterView;
    private readonly Character _model;
    /// <summary>
    /// Null when no Animator was found, so Update and OnSecondaryStateChanged check it before use.
    /// </summary>
    private readonly SecondaryStateVisitor _secondaryStateVisitor;
    private readonly ToolStateVisitor _toolStateVisitor;

    /// <summary>
    /// Smoothed aiming blend, eased toward a target between 0 and 1 on each frame while riding.
    /// </summary>
    private float _aimingForceValue;
    /// <summary>
    /// Weight last written to animator layer 1.
    /// </summary>
    private float _secondaryWeightValue;

    private readonly int _pistolForce = Animator.StringToHash("PistolForce");      //вес анимации выстрела из лево/правой руки
    private readonly int _prepareMelee = Animator.StringToHash("PrepareMelee");    //подготовка рукопашного оружия
    private readonly int _preparePistol = Animator.StringToHash("PreparePistolShot");  //подготовка к боевым состояниям (выстрел из пистолета/винтаря)
    private readonly int _prepareRifle = Animator.StringToHash("PrepareRifleShot");   //подготовка к боевым состояниям (выстрел из винтаря)
    private readonly int _pistolShot = Animator.StringToHash("PistolShot");        //выстрел из пистолета
    private readonly int _rifleShot = Animator.StringToHash("RifleShot");        //выстрел из винтаря
    private readonly int _meleeAttack = Animator.StringToHash("Punch");        //трим удара кулаком
    private readonly int _riderMoveForce = Animator.StringToHash("RiderMoveForce");  //синус угла наклона вагона (0 = стоим)
    private readonly int _death = Animator.StringToHash("Death");            //трим смерти
    private readonly int _consume = Animator.StringToHash("Consume");          //трим употребления еды
    private readonly int _turn = Animator.StringToHash("Rotate");             //состояние поворота на месте
    private readonly int _move = Animator.StringToHash("Move");               //состояние движения
    private readonly int _sit = Animator.StringToHash("Seat");                //состояние сидения
    private readonly int _run = Animator.StringToHash("Run");                 //состояние бега
    private readonly int _turnForce = Animator.StringToHash("LeftRotation");     //влево ли поворачивает персонаж
    private readonly int _repair = Animator.StringToHash("Repair");            //состояние ремонта
    private readonly int _stun = Animator.StringToHash("Stun");               //состояние оглушения
    private readonly int _prepareStun = Animator.StringToHash("PrepareStun");     //трим начала оглушения
    private readonly int _drumBoosting = Animator.StringToHash("DrumBoosting");     //состояние подкачки
    private readonly int _useJoint = Animator.StringToHash("UseJoint");         //состояние использования заготовок
    private readonly int _healthForce = Animator.StringToHash("HealthForce");     //является ли состояние персонажа раненным
    private readonly int _knifeAttack = Animator.StringToHash("KnifeAttack");     //трим выстрела ножом
    private readonly int _axeAttack = Animator.StringToHash("AxeAttack");       //трим выстрела кувалдой
    private readonly int _collectCoal = Animator.StringToHash("CollectCoal");     //состояние копания угля
    private readonly int _loadCoal = Animator.StringToHash("LoadCoal");         //состояние подкладывания угля в топку
    private readonly int _carryMove = Animator.StringToHash("CarryMove");       //состояние придыхательных движений при переноске угля
    private readonly int _extinguish = Animator.StringToHash("Extinguish");       //состояние тушения водой
    private readonly int _throw = Animator.StringToHash("Throw");             //состояние броска
    private readonly int _directThrow = Animator.StringToHash("DirectThrow");     //состояние броска САК
    private readonly int _prepareThrow = Animator.StringToHash("PrepareThrow");     //состояние начала броска
    private readonly int _prepareBow = Animator.StringToHash("PrepareBowShot");   //состояние натягивания лука
    private readonly int _bowShot = Animator.StringToHash("BowShot");         //состояние выстрела из лука
    private readonly int _heal = Animator.StringToHash("Heal");           //состояние лечения
    private readonly int _idleForce = Animator.StringToHash("IdleForce");       //вариации ожиданий в бою
    private readonly int _aimingForce = Animator.StringToHash("AimingForce");     //вариации наведения для стрельбы с вагона
    private readonly int _rear = Animator.StringToHash("Rear");             //трим в/за Баррикаду
    private readonly int _turretShot = Animator.StringToHash("TurretShot");       //трим выстрела из турели
    private readonly int _prepareTurret = Animator.StringToHash("TurretPrepare");   //трим подготовки турели
    private readonly int _cannonShotTrigger = Animator.StringToHash("CannonShot");    //трим выстрела из артиллерийской пушки
    private readonly int _turretShot2 = Animator.StringToHash("TurretShot_2");    //трим выстрела 2 из турели пушки
    private readonly int _turretReload = Animator.StringToHash("TurretReload");    //трим Зарядки через банник
    private readonly int _turretTypeForce = Animator.StringToHash("TurretTypeForce");  //тип турели (0 = артиллерийское орудие, 0.5 = гаубица, 1 = пулемёт)

    /// <summary>
    /// Outgoing primary state, written by OnPrimaryStateChanged just before dispatch and also by
    /// the Fix and JointFix visits; the Heal, Extinguish and Detach visits compare against it so
    /// that re-entering the same state does not restart its sound.
    /// </summary>
    private BaseState LastState { get; set; }

    private bool _secondaryEnabled;

    /// <summary>
    /// Drives the sit blend on layer 1; built with 2.0f and advanced in Update with the current
    /// sitting flag.
    /// </summary>
    private readonly ValueInterpolation _secondaryLayerInterpolation;

    /// <summary>
    /// Cleared by OnRearStart and set again by OnRearComplete; while false, Update forces layers 2
    /// and 3 to weight 0 even for a rider.
    /// </summary>
    private bool _transportLayerEnabled;

    /// <summary>
    /// The Animator must be found before tools, layers and the tool visitor are used. _tools and
    /// _sounds already exist here because C# runs field initializers before the constructor body,
    /// even for fields declared at the end of the class. The model holds these handlers until
    /// OnDestroy removes them.
    /// </summary>
    public AnimatedCharacterView(CharacterView characterView, Character model, Transform rightHand, Transform leftHand, ECharacterType characterType)
    {
        _transform = characterView.transform;
        _characterView = characterView;

        model.OnPrimaryStateChanged += OnPrimaryStateChanged;
        model.OnPrimaryStateChangedDistinct += OnPrimaryStateChangedDistinct;
        model.OnSecondaryStateChanged += OnSecondaryStateChanged;
        
        _model = model;
        _transportLayerEnabled = true;

        // Passing true includes inactive children; only the first result is used.
        var animatorsCache = _transform.GetComponentsInChildren<Animator>(true);
        if (animatorsCache.Length > 0)
        {
            _characterAnimator = animatorsCache[0];
            // Starts Idle on layer 0 at a random normalized time between 0 and 1, so characters
            // sharing a controller do not animate in step.
            animatorsCache[0].Play("Idle", 0, UnityEngine.Random.Range(0f, 1f));

            // The listener is added to the animator's own GameObject and handed this instance.
            var animationListener = _characterAnimator.transform.gameObject.AddComponent<AnimationEventListener>();
            animationListener.Init(this);
            _secondaryStateVisitor = new SecondaryStateVisitor(_characterAnimator);
        }

        _secondaryLayerInterpolation = new ValueInterpolation(2.0f);
        
        _toolStateVisitor = new ToolStateVisitor(this);

        // Each tool goes under the given hand; a null or empty URI leaves that slot null, and
        // SetTool then ignores it.
        CreateTool(ETool.Hammer, SpecialModifiersCharacter.Context.hammerUri, rightHand);
        CreateTool(ETool.Shovel, SpecialModifiersCharacter.Context.shovelUri, rightHand);
        CreateTool(ETool.ShovelWithCoal, SpecialModifiersCharacter.Context.shovelWithCoalUri, rightHand);
        CreateTool(ETool.Extinguisher, SpecialModifiersCharacter.Context.extinguisherUri, leftHand);
        CreateTool(ETool.Rammer, SpecialModifiersCharacter.Context.rammerUri, leftHand);
        CreateTool(ETool.Revolver, SpecialModifiersCharacter.Context.revolverURI, leftHand);

        // Layer 0 is the base layer, so only a non-zero index from GetAnimationLayer gets weight
        // 1; for example Woman turns on layer 5 while Normal changes nothing.
        if (AnimatorIsReady)
        {
            var characterTypeLayer = GetAnimationLayer(characterType);
            if (characterTypeLayer != 0) _characterAnimator.SetLayerWeight(characterTypeLayer, 1);
        }

        // Slot None is never filled, so this hides every spawned tool.
        SetTool(ETool.None);
        _characterView.Model.SetWeapon(EWeapon.NumberOf);

        LoadSounds();
    }

    /// <summary>
    /// Maps the character type to an extra animator layer index; Normal and any unlisted type
    /// return 0, which the constructor treats as no extra layer.
    /// </summary>
    private int GetAnimationLayer(ECharacterType characterType)
    {
        switch (characterType)
        {
            case ECharacterType.Normal:
                return 0;
            case ECharacterType.Woman:
                return 5;
            case ECharacterType.Bigman:
                return 4;
        }
        return 0;
    }

    /// <summary>
    /// Spawns one tool prefab from Preloader and stores it at the tool's index; the copy is reset
    /// to the parent's origin and orientation so it sits on the hand bone.
    /// </summary>
    private void CreateTool(ETool inTool, string inPrefabPath, Transform inParent)
    {
        if (String.IsNullOrEmpty(inPrefabPath)) return;

        var prefab = Preloader.LoadGameObject(inPrefabPath, false);
        var newTool = GameObject.Instantiate(prefab);
        
        if (newTool != null)
        {
            newTool.transform.parent = inParent;
            newTool.transform.localPosition = Vector3.zero;
            newTool.transform.localRotation = Quaternion.identity;

            _tools[(int) inTool] = newTool;
        }
    }

    /// <summary>
    /// Activates only the slot matching inTool and deactivates all others, touching a GameObject
    /// only when its active flag actually changes. Passing None deactivates every tool because slot
    /// 0 stays empty. ToolStateVisitor, CheckCarryMoving, the distinct-state handler and the coal
    /// callbacks all go through here, so the last caller wins.
    /// </summary>
    private void SetTool(ETool inTool)
    {
        for (var i = 0; i < (int) ETool.NumOfTools; i++)
        {
            var isActive = i == (int) inTool;
            var newTool = _tools[i];
            if (newTool != null && newTool.activeSelf != isActive)
            {
                newTool.SetActive(isActive);
            }
        }
    }

    /// <summary>
    /// Chooses the hand holding the ranged weapon. For a rider it depends on weapon type and the
    /// signed aiming angle from Update: a rifle goes to the right hand when the angle is below 0.1
    /// (say -45) and to the left at 30, while other weapons do the opposite. Off a vehicle
    /// riderLayerWeight is 0 and defaultWeaponHand is used.
    /// </summary>
    private void UpdateWeaponView(float angle, float riderLayerWeight)
    {
        if (_characterView.rangedWeaponView != null)
        {
            var weaponHand = riderLayerWeight > 0 ?
                (_characterView.rangedWeaponView.Model.WeaponType == EWeaponType.Rifle ? (angle < 0.1f ? EWeaponHand.RightHand : EWeaponHand.LeftHand) : (angle < 0.1f ? EWeaponHand.LeftHand : EWeaponHand.RightHand)) :
                _characterView.rangedWeaponView.defaultWeaponHand;
            _characterView.SwitchWeapon(EWeapon.PrimaryWeapon, weaponHand);
        }
    }

    private bool _drawDebug;

    /// <summary>
    /// Which hand fired last for a two-handed pistol view; flipped on each PistolShotState and read
    /// by PreparePistolShotState to set PistolForce.
    /// </summary>
    private bool _lastLeftHand;

    /// <summary>
    /// Per-frame driver. The secondary visitor is updated whenever it exists, but no animator value
    /// is written unless AnimatorIsReady.
    /// </summary>
    public void Update(float dTime, bool drawDebug)
    {
        _drawDebug = drawDebug;

        if (_secondaryStateVisitor != null)
            _secondaryStateVisitor.Update();

        if (AnimatorIsReady)
        {
            // A character preparing to die loses both the rider blend and the sitting blend, even
            // if still mounted or seated.
            var riderLayerWeight = _model.IsRider && !_model.IsPreparingToDeath ? 1f : 0f;
            var isSitting = _characterAnimator.GetBool(_sit) && !_model.IsPreparingToDeath;

            _secondaryLayerInterpolation.Update(dTime, isSitting);
            // For the same interpolation value t this gives t while sitting and 1 - t while
            // standing, so layer 1 fades toward the sitting pose and back out afterwards.
            _secondaryWeightValue = Mathf.Lerp(isSitting ? 0 : 1, isSitting ? 1 : 0, _secondaryLayerInterpolation.Value);
            _characterAnimator.SetLayerWeight(1, _secondaryWeightValue);

            // Between OnStartReload or OnCannonBallInjected and OnReloadComplete, the turret's
            // rammer is placed at the left hand bone every frame.
            if (_operatedTurret != null)
            {
                _operatedTurret.SetRammer(_characterView.leftHandBone.position);
            }

            // Wounded means relative HP below the configured threshold; IdleForce becomes 1 when
            // sitting, 0.5 when wounded and 0 otherwise, with sitting taking priority.
            var isWounded = _model.RelativeHp < SpecialModifiersCharacter.Context.characterMinHPForRunCoefficient;

            _characterAnimator.SetFloat(_idleForce, isSitting ? 1f : (isWounded ? 0.5f : 0f));
            _characterAnimator.SetFloat(_idleForce, isSitting ? 1f : (isWounded ? 0.5f : 0f));
            _characterAnimator.SetFloat(_healthForce, isWounded ? 1 : 0);
            // Layers 2 and 3 hold the rider pose; they are 0 when not riding, when preparing to
            // die, or between OnRearStart and OnRearComplete.
            _characterAnimator.SetLayerWeight(2, _transportLayerEnabled ? riderLayerWeight : 0f);
            _characterAnimator.SetLayerWeight(3, _transportLayerEnabled ? riderLayerWeight : 0f);

            // Stays 0 for non-riders; UpdateWeaponView then uses the default hand anyway because
            // riderLayerWeight is 0.
            var angle = 0f;
            if (_model.IsRider)
            {
                if (TransportManager.instance != null)
                {
                    var transport = TransportManager.instance.GetById(_model.ParentId);
                    if (transport != null)
                    {
                        var transportDirection = transport.Direction;
                        // (-z, 0, x) is the transport direction turned 90 degrees in the
                        // horizontal plane, and its dot product with the character's facing gives
                        // the side. Example: transport (0,0,1) and facing (1,0,0) give
                        // perpendicular (-1,0,0), dot -1, sign 1 and angle +90; facing (-1,0,0)
                        // gives -90.
                        var directionSign = Vector3.Dot(_model.Direction, new Vector3(-transportDirection.z, 0, transportDirection.x)) > 0 ? -1 : 1;
                        angle = Vector3.Angle(_model.Direction, transportDirection) * directionSign;
                    }

                    // Maps the signed angle to a blend: -90 gives 0, straight ahead 0.5, +90 gives
                    // 1. When the transport is not found, angle stays 0 and the target is 0.5.
                    var aimingForce = (angle + 90) / 180;

                    // Closes a fraction dTime*3 of the remaining gap each frame, for example 6% at
                    // dTime 0.02; since Mathf.Lerp clamps t, a frame of one third of a second or
                    // longer snaps straight to the target.
                    _aimingForceValue = Mathf.Lerp(_aimingForceValue, aimingForce, dTime * 3);

                    _characterAnimator.SetFloat(_aimingForce, _aimingForceValue);

                    // Rider speed is a fixed step per transport gait, not a measured speed.
                    var speedByState = GetRiderSpeedByTransportState(transport);
                    _characterAnimator.SetFloat(_riderMoveForce, speedByState);
                }
            }

            UpdateWeaponView(angle, riderLayerWeight);
        }
    }

    /// <summary>
    /// Idle 0, Walk 0.1, Trot 0.5, Run 1; a null transport or any other state gives 0. States are
    /// compared with == against the BaseState.Factory instances.
    /// </summary>
    private float GetRiderSpeedByTransportState(Transport transport)
    {
        if (transport != null)
        {
            if (transport.PrimaryState == BaseState.Factory.Idle)
                return 0;
            if (transport.PrimaryState == BaseState.Factory.Walk)
                return 0.1f;
            if (transport.PrimaryState == BaseState.Factory.Trot)
                return 0.5f;
            if (transport.PrimaryState == BaseState.Factory.Run)
                return 1;
        }
        return 0;
    }

    /// <summary>
    /// Swaps the empty shovel for the loaded one and plays the dig sound; OnCoalThrowed does the
    /// reverse.
    /// </summary>
    public void OnCoalDigComplete()
    {
        PlaySound(ESound.CollectCoal);

        SetTool(ETool.ShovelWithCoal);
    }

    public void OnCoalThrowed()
    {
        PlaySound(ESound.LoadToFirebox);

        SetTool(ETool.Shovel);
    }

    /// <summary>
    /// Rear start and complete bracket the barricade move; Update reads this flag to mute the rider
    /// layers in between.
    /// </summary>
    public void OnRearComplete()
    {
        _transportLayerEnabled = true;
    }

    public void OnRearStart()
    {
        _transportLayerEnabled = false;
    }

    /// <summary>
    /// Looks up the turret of the carriage given by the model's ParentId and keeps it so Update can
    /// move its rammer; the rammer is disabled here and re-enabled by OnCannonBallInjected. Without
    /// TrainView the held turret is left unchanged; an unknown carriage sets it to null.
    /// </summary>
    public void OnStartReload()
    {
        if (TrainView.Instance != null)
        {
            _operatedTurret = TrainView.Instance.GetTurretByCarriageId(_model.ParentId);

            if (_operatedTurret != null)
            {
                _operatedTurret.DisableRammer();
            }
        }
    }

    /// <summary>
    /// Same lookup as OnStartReload, then enables the rammer.
    /// </summary>
    public void OnCannonBallInjected()
    {
        if (TrainView.Instance != null)
        {
            _operatedTurret = TrainView.Instance.GetTurretByCarriageId(_model.ParentId);

            if (_operatedTurret != null)
            {
                _operatedTurret.EnableRammer();
            }
        }
    }

    /// <summary>
    /// Disables the held turret's rammer and clears the reference, ending per-frame rammer
    /// placement; with no turret held it only clears, so Break and many Visit overloads call it
    /// unconditionally.
    /// </summary>
    public void OnReloadComplete()
    {
        if (_operatedTurret != null)
        {
            _operatedTurret.DisableRammer();
        }

        _operatedTurret = null;
    }

    /// <summary>
    /// Unity's integer Random.Range excludes its maximum, so adding 1 lets Repair3 be picked; the
    /// result is Repair1, Repair2 or Repair3 with equal odds, which relies on those three staying
    /// consecutive in ESound.
    /// </summary>
    public void OnRepairHammerHit()
    {
        var sound = UnityEngine.Random.Range((int) ESound.Repair1, (int) ESound.Repair3 + 1);
        PlaySound((ESound) sound);
    }

    /// <summary>
    /// Values double as indices into _sounds; NumOfSounds must stay last because it sizes the array
    /// and bounds the loop in OnDestroy.
    /// </summary>
    private enum ESound
    {
        Selected,
        Repair1,
        Repair2,
        Repair3,
        Extinguish,
        Heal,
        Detach,
        RemoveObstacle,
        Death,
        LoadToFirebox,
        CollectCoal,
        NumOfSounds
    }

    private readonly Sound[] _sounds = new Sound[(int)ESound.NumOfSounds];

    /// <summary>
    /// Fills _sounds from the shared actions sound description; any slot may remain null.
    /// </summary>
    private void LoadSounds()
    {
        var desc = SpecialModifiers.Context.actionsSounds;
        InitSound(ESound.Selected, desc.selected);
        InitSound(ESound.Repair1, desc.hammerHit1);
        InitSound(ESound.Repair2, desc.hammerHit2);
        InitSound(ESound.Repair3, desc.hammerHit3);
        InitSound(ESound.Extinguish, desc.extinguish);
        InitSound(ESound.Heal, desc.heal);
        InitSound(ESound.Detach, desc.detach);
        InitSound(ESound.RemoveObstacle, desc.removeObstacle);
        InitSound(ESound.Death, desc.death);
        InitSound(ESound.LoadToFirebox, desc.loadToFirebox);
        InitSound(ESound.CollectCoal, desc.collectCoal);
    }

    /// <summary>
    /// Skips a null description or one with no clips, leaving the slot null so PlaySound and
    /// StopSound do nothing for it. Each Sound is bound to this transform and reads volume through
    /// SoundVolumeProvider.
    /// </summary>
    private void InitSound(ESound soundType, SoundDesc desc)
    {
        if (desc == null || desc.sounds.Length == 0) return;

        _sounds[(int)soundType]
            = new Sound(desc, _transform, SoundVolumeProvider);
    }

    /// <summary>
    /// Plays even if the sound is already playing; with debug drawing on, that overlap is logged
    /// with a UTC minutes:seconds stamp carrying six fractional digits.
    /// </summary>
    private void PlaySound(ESound soundType)
    {
        var sound = _sounds[(int)soundType];
        if (sound != null)
        {
            if (sound.IsPlaying && _drawDebug)
            {
                Debug.Log(DateTime.UtcNow.ToString("mm:ss.ffffff") + " - " + soundType);
            }
            sound.Play();
        }
    }

    private void StopSound(ESound soundType)
    {
        var sound = _sounds[(int)soundType];
        if (sound != null) sound.Stop();
    }

    /// <summary>
    /// Passed as a delegate, so volume is read from the model at each call rather than fixed at
    /// construction.
    /// </summary>
    private float SoundVolumeProvider()
    {
        return _model.SoundVolume;
    }

    /// <summary>
    /// Logs the change when debugging, then lets SecondaryStateVisitor apply the new secondary
    /// state; nothing is applied without a ready Animator.
    /// </summary>
    private void OnSecondaryStateChanged(BaseState newState, BaseState oldState)
    {
        if (_drawDebug)
        {
            Debug.Log(string.Format("{0} <color=yellow>SECONDARY</color> new state: <color=lime>{1}</color> old state: <color=red>{2}</color>", _transform.name, newState, oldState));
        }

        if (_secondaryStateVisitor != null && AnimatorIsReady)
        {
            newState.Accept(_secondaryStateVisitor);
        }
    }

    /// <summary>
    /// Plays the selection sound only on entering selection: isSelected is true while the view is
    /// not yet marked Selected.
    /// </summary>
    public void OnSelect(bool isSelected)
    {
        if (isSelected && !_characterView.Selected)
        {
            PlaySound(ESound.Selected);
        }
    }

    /// <summary>
    /// Runs on every primary state change. It records LastState before dispatch so Visit overloads
    /// can tell a repeated state from a new one. It clears the move and run flags when leaving a
    /// non-idle state for anything other than walk, run or idle, and stops the looping sound of the
    /// state being left. Only then does it dispatch to this class's Visit overloads.
    /// </summary>
    private void OnPrimaryStateChanged(BaseState newState, BaseState oldState)
    {
        LastState = oldState;

        //в общих случая отменяем все анимации при сбросе состояния
        //костыль: состояние не меняется, но мы должны выключить анимацию
        if (newState != BaseState.Factory.Walk && newState != BaseState.Factory.Run && newState != BaseState.Factory.Idle && oldState != BaseState.Factory.Idle)
        {
            StopMoveAnimation();
        }

        // At most one of these four sounds belongs to the outgoing state, so a chain of else-ifs
        // covers it.
        if (oldState == BaseState.Factory.Extinguish) StopSound(ESound.Extinguish);
        else if (oldState == BaseState.Factory.Heal) StopSound(ESound.Heal);
        else if (oldState == BaseState.Factory.LoadCoal) StopSound(ESound.LoadToFirebox);
        else if (oldState == BaseState.Factory.CollectCoal) StopSound(ESound.CollectCoal);

        if (AnimatorIsReady)
        {
            newState.Accept(this);
        }
    }

    /// <summary>
    /// Sets a role-based default before state rules apply: carrying coal shows the loaded shovel, a
    /// TenderSupport character the empty shovel, anyone else no tool with the primary weapon.
    /// ToolStateVisitor then replaces that choice for the states it overrides. _carryMoving here is
    /// whatever the last Visit or CheckCarryMoving left.
    /// </summary>
    private void OnPrimaryStateChangedDistinct(BaseState newState, BaseState oldState)
    {
        if (_drawDebug)
        {
            Debug.Log(DateTime.UtcNow.ToString("mm:ss.ffffff") + " - " + _transform.name + " <color=red>PRIMARY</color> new state: <color=lime>" + newState + "</color> old state: <color=red>" + oldState + "</color>");
        }

        var isTender = _model.Behavior == ECharacterBehavior.TenderSupport;

        if (_carryMoving)
        {
            SetTool(ETool.ShovelWithCoal);
            _model.SetWeapon(EWeapon.NumberOf);
        }
        else if (isTender)
        {
            SetTool(ETool.Shovel);
            _model.SetWeapon(EWeapon.NumberOf);
        }
        else
        {
            SetTool(ETool.None);
            _model.SetWeapon(EWeapon.PrimaryWeapon);
        }

        if (AnimatorIsReady)
        {
            newState.Accept(_toolStateVisitor);
        }
    }

    /// <summary>
    /// True only with an Animator that is enabled and has a controller; every animator write
    /// reached from Update or the model events is gated on it.
    /// </summary>
    private bool AnimatorIsReady
    {
        get { return _characterAnimator != null && _characterAnimator.enabled && _characterAnimator.runtimeAnimatorController != null; }
    }

    /// <summary>
    /// Checks readiness itself because OnPrimaryStateChanged calls it before its own Accept check.
    /// </summary>
    private void StopMoveAnimation()
    {
        if (AnimatorIsReady)
        {
            _characterAnimator.SetBool(_move, false);
            _characterAnimator.SetBool(_run, false);
        }
    }

    /// <summary>
    /// Full reset for UnderTreatment and Death: releases any turret, then clears every preparation,
    /// action and movement flag, much like the Idle visit but leaving run, sit, turretShot2, the
    /// weapon and the carry field as they are.
    /// </summary>
    private void Break()
    {
        OnReloadComplete();

        _characterAnimator.SetBool(_prepareMelee, false);
        _characterAnimator.SetBool(_prepareRifle, false);
        _characterAnimator.SetBool(_preparePistol, false);
        _characterAnimator.SetBool(_prepareBow, false);
        _characterAnimator.SetBool(_prepareThrow, false);
        _characterAnimator.SetBool(_repair, false);
        _characterAnimator.SetBool(_useJoint, false);
        _characterAnimator.SetBool(_turn, false);
        _characterAnimator.SetBool(_move, false);
        _characterAnimator.SetBool(_heal, false);
        _characterAnimator.SetBool(_collectCoal, false);
        _characterAnimator.SetBool(_loadCoal, false);
        _characterAnimator.SetBool(_extinguish, false);
        _characterAnimator.SetBool(_carryMove, false);
        _characterAnimator.SetBool(_prepareTurret, false);
        _characterAnimator.SetBool(_turretShot, false);
        _characterAnimator.SetBool(_turretReload, false);
        _characterAnimator.SetBool(_drumBoosting, false);
    }

    /// <summary>
    /// True while the character is shown carrying coal; written by CheckCarryMoving and several
    /// Visit overloads, read by OnPrimaryStateChangedDistinct.
    /// </summary>
    private bool _carryMoving;

    /// <summary>
    /// Carrying needs cargo mass above 0, TenderSupport behavior and a parent carriage that is a
    /// locomotive; a negative ParentId means no carriage and gives false. The result drives the
    /// CarryMove flag and either shows the loaded shovel or hides every tool.
    /// </summary>
    private void CheckCarryMoving()
    {
        Carriage parentCarriage = null;
        if (_model.ParentId >= 0)
        {
            parentCarriage = CarriageManager.instance.GetById(_model.ParentId);
        }

        _carryMoving = _model.CargoMass > 0 && _model.Behavior == ECharacterBehavior.TenderSupport && parentCarriage != null && parentCarriage.IsLocomotive;
        _characterAnimator.SetBool(_carryMove, _carryMoving);
        SetTool(_carryMoving ? ETool.ShovelWithCoal : ETool.None);
    }

    /// <summary>
    /// Releases any turret and clears action, turret, bow, heal and stun flags; movement and
    /// preparation flags are left as they are.
    /// </summary>
    public override void Visit(NoneState state)
    {
        OnReloadComplete();

        _characterAnimator.SetBool(_extinguish, false);
        _characterAnimator.SetBool(_prepareBow, false);
        _characterAnimator.SetBool(_heal, false);
        _characterAnimator.SetBool(_prepareTurret, false);
        _characterAnimator.SetBool(_turretShot, false);
        _characterAnimator.SetBool(_turretReload, false);
        _characterAnimator.SetBool(_drumBoosting, false);
        _characterAnimator.SetBool(_stun, false);
    }

    /// <summary>
    /// Neutral pose: every preparation and action flag apart from run and sit is cleared, carrying
    /// ends and the primary weapon is selected.
    /// </summary>
    public override void Visit(IdleState state)
    {
        OnReloadComplete();

        _characterAnimator.SetBool(_prepareMelee, false);
        _characterAnimator.SetBool(_prepareRifle, false);
        _characterAnimator.SetBool(_preparePistol, false);
        _characterAnimator.SetBool(_prepareBow, false);
        _characterAnimator.SetBool(_prepareThrow, false);
        _characterAnimator.SetBool(_repair, false);
        _characterAnimator.SetBool(_useJoint, false);
        _characterAnimator.SetBool(_turn, false);
        _characterAnimator.SetBool(_move, false);
        _characterAnimator.SetBool(_heal, false);
        _characterAnimator.SetBool(_collectCoal, false);
        _characterAnimator.SetBool(_loadCoal, false);
        _characterAnimator.SetBool(_extinguish, false);
        _characterAnimator.SetBool(_prepareTurret, false);
        _characterAnimator.SetBool(_turretShot, false);
        _characterAnimator.SetBool(_turretShot2, false);
        _characterAnimator.SetBool(_turretReload, false);
        _characterAnimator.SetBool(_drumBoosting, false);
        _carryMoving = false;
        _characterAnimator.SetBool(_carryMove, _carryMoving);
        _model.SetWeapon(EWeapon.PrimaryWeapon);
    }

    /// <summary>
    /// Walking turns Move on and Run off after clearing action flags; CheckCarryMoving runs last so
    /// the carry pose and tool reflect the current cargo.
    /// </summary>
    public override void Visit(WalkState state)
    {
        OnReloadComplete();

        _characterAnimator.SetBool(_prepareMelee, false);
        _characterAnimator.SetBool(_prepareRifle, false);
        _characterAnimator.SetBool(_preparePistol, false);
        _characterAnimator.SetBool(_prepareThrow, false);
        _characterAnimator.SetBool(_prepareBow, false);
        _characterAnimator.SetBool(_turn, false);
        _characterAnimator.SetBool(_repair, false);
        _characterAnimator.SetBool(_useJoint, false);
        _characterAnimator.SetBool(_move, true);
        _characterAnimator.SetBool(_run, false);
        _characterAnimator.SetBool(_heal, false);
        _characterAnimator.SetBool(_collectCoal, false);
        _characterAnimator.SetBool(_loadCoal, false);
        _characterAnimator.SetBool(_extinguish, false);
        _characterAnimator.SetBool(_prepareTurret, false);
        _characterAnimator.SetBool(_turretShot, false);
        _characterAnimator.SetBool(_turretShot2, false);
        _characterAnimator.SetBool(_turretReload, false);
        _characterAnimator.SetBool(_drumBoosting, false);

        CheckCarryMoving();
    }

    /// <summary>
    /// As for walking, with Run also on.
    /// </summary>
    public override void Visit(RunState state)
    {
        OnReloadComplete();

        _characterAnimator.SetBool(_prepareMelee, false);
        _characterAnimator.SetBool(_prepareRifle, false);
        _characterAnimator.SetBool(_preparePistol, false);
        _characterAnimator.SetBool(_prepareThrow, false);
        _characterAnimator.SetBool(_repair, false);
        _characterAnimator.SetBool(_useJoint, false);
        _characterAnimator.SetBool(_move, true);
        _characterAnimator.SetBool(_run, true);
        _characterAnimator.SetBool(_heal, false);
        _characterAnimator.SetBool(_extinguish, false);
        _characterAnimator.SetBool(_collectCoal, false);
        _characterAnimator.SetBool(_loadCoal, false);
        _characterAnimator.SetBool(_turn, false);
        _characterAnimator.SetBool(_prepareTurret, false);
        _characterAnimator.SetBool(_turretShot, false);
        _characterAnimator.SetBool(_turretShot2, false);
        _characterAnimator.SetBool(_turretReload, false);
        _characterAnimator.SetBool(_drumBoosting, false);

        CheckCarryMoving();
    }

    /// <summary>
    /// -right is the character's left, so a positive dot with the model's facing means turning left
    /// and LeftRotation becomes 1, otherwise 0.
    /// </summary>
    public override void Visit(TurnState state)
    {
        var leftRotation = false;
        if (_transform != null)
        {
            leftRotation = Vector3.Dot(_transform.right * -1, _model.Direction) > 0;
        }

        _characterAnimator.SetBool(_prepareMelee, false);
        _characterAnimator.SetBool(_prepareRifle, false);
        _characterAnimator.SetBool(_preparePistol, false);
        _characterAnimator.SetBool(_collectCoal, false);
        _characterAnimator.SetBool(_repair, false);
        _characterAnimator.SetBool(_loadCoal, false);
        _characterAnimator.SetBool(_heal, false);
        _characterAnimator.SetFloat(_turnForce, leftRotation ? 1 : 0);
        _characterAnimator.SetBool(_prepareTurret, false);
        _characterAnimator.SetBool(_turretShot, false);
        _characterAnimator.SetBool(_turretShot2, false);
        _characterAnimator.SetBool(_turretReload, false);

        CheckCarryMoving();
    }

    /// <summary>
    /// A trigger fires once, so no flag needs clearing afterwards.
    /// </summary>
    public override void Visit(ConsumeState state)
    {
        _characterAnimator.SetTrigger(_consume);
    }

    /// <summary>
    /// The Seat flag feeds both the animator and Update, which reads it back to blend layer 1; the
    /// attack sector is reset on both sit and stand.
    /// </summary>
    public override void Visit(SitState state)
    {
        _characterAnimator.SetBool(_sit, true);
        _characterView.ResetAttackSector();
    }

    public override void Visit(StandState state)
    {
        _characterAnimator.SetBool(_sit, false);
        _characterView.ResetAttackSector();
    }

    /// <summary>
    /// The three turret prepare visits differ only in TurretTypeForce (0.5 here); each rechecks
    /// carrying first and switches a held gatling shot off before preparing.
    /// </summary>
    public override void Visit(HowitzerTurretPrepareState state)
    {
        CheckCarryMoving();

        _characterAnimator.SetFloat(_turretTypeForce, 0.5f);
        _characterAnimator.SetBool(_turretShot, false);
        _characterAnimator.SetBool(_prepareTurret, true);
    }

    public override void Visit(GatlingTurretPrepareState state)
    {
        CheckCarryMoving();

        _characterAnimator.SetFloat(_turretTypeForce, 1);
        _characterAnimator.SetBool(_turretShot, false);
        _characterAnimator.SetBool(_prepareTurret, true);
    }

    public override void Visit(CannonTurretPrepareState state)
    {
        CheckCarryMoving();

        _characterAnimator.SetFloat(_turretTypeForce, 0);
        _characterAnimator.SetBool(_turretShot, false);
        _characterAnimator.SetBool(_prepareTurret, true);
    }

    /// <summary>
    /// Cannon and howitzer shots fire the same CannonShot trigger; the TurretTypeForce set just
    /// before selects the blend.
    /// </summary>
    public override void Visit(CannonTurretShotState state)
    {
        _characterAnimator.SetFloat(_turretTypeForce, 0);
        _characterAnimator.SetTrigger(_cannonShotTrigger);
    }

    /// <summary>
    /// The second cannon shot also ends the reload pose.
    /// </summary>
    public override void Visit(CannonTurretAdvancedShotState state)
    {
        _characterAnimator.SetFloat(_turretTypeForce, 0);
        _characterAnimator.SetBool(_turretReload, false);
        _characterAnimator.SetTrigger(_turretShot2);
    }

    /// <summary>
    /// Gatling fire is a held bool, not a trigger; it stays on until a prepare, reload, extinguish,
    /// idle, walk, run, turn, none or Break clears it.
    /// </summary>
    public override void Visit(GatlingTurretShotState state)
    {
        _characterAnimator.SetFloat(_turretTypeForce, 1);
        _characterAnimator.SetBool(_turretShot, true);
    }

    public override void Visit(HowitzerTurretShotState state)
    {
        _characterAnimator.SetFloat(_turretTypeForce, 0.5f);
        _characterAnimator.SetTrigger(_cannonShotTrigger);
    }

    /// <summary>
    /// Reload is a held bool for all three turret types; the gatling version also clears shooting,
    /// extinguish and repair.
    /// </summary>
    public override void Visit(CannonTurretReloadState state)
    {
        _characterAnimator.SetFloat(_turretTypeForce, 0);
        _characterAnimator.SetBool(_turretReload, true);
    }

    public override void Visit(GatlingTurretReloadState state)
    {
        _characterAnimator.SetBool(_turretShot, false);
        _characterAnimator.SetBool(_extinguish, false);
        _characterAnimator.SetBool(_repair, false);
        _characterAnimator.SetFloat(_turretTypeForce, 1);
        _characterAnimator.SetBool(_turretReload, true);
    }

    public override void Visit(HowitzerTurretReloadState state)
    {
        _characterAnimator.SetFloat(_turretTypeForce, 0.5f);
        _characterAnimator.SetBool(_turretReload, true);
    }

    public override void Visit(PrepareRifleShotState state)
    {
        _model.SetWeapon(EWeapon.PrimaryWeapon);

        _characterAnimator.SetBool(_prepareMelee, false);
        _characterAnimator.SetBool(_prepareRifle, true);
    }

    /// <summary>
    /// CheckCarryMoving runs first for its tool choice, then carrying is forced off. Two-handed
    /// pistol views get PistolForce 0.5 after a left-hand shot and 1 otherwise; one-handed views
    /// get 0.
    /// </summary>
    public override void Visit(PreparePistolShotState state)
    {
        CheckCarryMoving();

        _model.SetWeapon(EWeapon.PrimaryWeapon);

        _characterAnimator.SetBool(_prepareMelee, false);
        _characterAnimator.SetBool(_preparePistol, true);
        _characterAnimator.SetBool(_prepareBow, false);
        _carryMoving = false;
        _characterAnimator.SetBool(_carryMove, _carryMoving);

        var isTwoHands = false;
        if (_model.RangedWeapon != null)
        {
            isTwoHands = _model.RangedWeapon.IsTwoHandsView;
        }

        var PistolForceValue = isTwoHands ? (_lastLeftHand ? 0.5f : 1f) : 0;
        _characterAnimator.SetFloat(_pistolForce, PistolForceValue);        
    }

    public override void Visit(PrepareBowState state)
    {
        _model.SetWeapon(EWeapon.PrimaryWeapon);

        _characterAnimator.SetBool(_prepareMelee, false);
        _characterAnimator.SetBool(_preparePistol, false);
        _characterAnimator.SetBool(_prepareBow, true);
    }

    /// <summary>
    /// Preparing a throw also stands the character up.
    /// </summary>
    public override void Visit(PrepareThrowState state)
    {
        _characterAnimator.SetBool(_prepareThrow, true);
        _characterAnimator.SetBool(_prepareMelee, false);
        _characterAnimator.SetBool(_prepareBow, false);
        _characterAnimator.SetBool(_sit, false);
    }

    /// <summary>
    /// Moving between carriages plays the move pose and rechecks carrying.
    /// </summary>
    public override void Visit(ChangeCarriageState state)
    {
        _characterAnimator.SetBool(_move, true);
        CheckCarryMoving();
    }

    public override void Visit(BowAttackState state)
    {
        _characterAnimator.SetTrigger(_bowShot);
    }

    /// <summary>
    /// Skipped while the character is preparing to die.
    /// </summary>
    public override void Visit(RearState state)
    {
        if (!_model.IsPreparingToDeath)
        {
            _characterAnimator.SetTrigger(_rear);
        }
    }

    /// <summary>
    /// The hand flips before PistolForce is computed, so starting with _lastLeftHand false,
    /// consecutive two-handed shots give 0.5, 1, 0.5.
    /// </summary>
    public override void Visit(PistolShotState state)
    {
        _characterAnimator.SetTrigger(_pistolShot);
        _lastLeftHand = !_lastLeftHand;
        var isTwoHands = false;
        if (_model.RangedWeapon != null)
        {
            isTwoHands = _model.RangedWeapon.IsTwoHandsView;
        }

        var PistolForceValue = isTwoHands ? (_lastLeftHand ? 0.5f : 1f) : 0;
        _characterAnimator.SetFloat(_pistolForce, PistolForceValue);
    }
    
    public override void Visit(ThrowState state)
    {
        _characterAnimator.SetTrigger(_throw);
    }

    public override void Visit(DirectThrowState state)
    {
        _characterAnimator.SetTrigger(_directThrow);
    }

    public override void Visit(RifleShotState state)
    {
        _characterAnimator.SetTrigger(_rifleShot);
    }

    /// <summary>
    /// Axe and cudgel attacks share the AxeAttack trigger.
    /// </summary>
    public override void Visit(AxeAttackState state)
    {
        _characterAnimator.SetTrigger(_axeAttack);
    }

    /// <summary>
    /// Melee attacks set the weapon slot themselves: MeleeWeapon for the knife, NumberOf for fists.
    /// </summary>
    public override void Visit(KnifeAttackState state)
    {
        _model.SetWeapon(EWeapon.MeleeWeapon);
        _characterAnimator.SetTrigger(_knifeAttack);
    }

    public override void Visit(FistsAttackState state)
    {
        _model.SetWeapon(EWeapon.NumberOf);
        _characterAnimator.SetTrigger(_meleeAttack);
    }

    public override void Visit(CudgelAttackState state)
    {
        _characterAnimator.SetTrigger(_axeAttack);
    }

    /// <summary>
    /// Preparing melee ends carrying, switches off rifle and pistol preparation, stands up and
    /// stops joint use.
    /// </summary>
    public override void Visit(PrepareMeleeState state)
    {
        _model.SetWeapon(EWeapon.MeleeWeapon);

        _carryMoving = false;
        _characterAnimator.SetBool(_carryMove, _carryMoving);

        _characterAnimator.SetBool(_prepareRifle, false);
        _characterAnimator.SetBool(_preparePistol, false);
        _characterAnimator.SetBool(_prepareMelee, true);
        _characterAnimator.SetBool(_sit, false);
        _characterAnimator.SetBool(_useJoint, false);
    }

    /// <summary>
    /// Repair records LastState itself and ends coal, bow, extinguish and carry poses; the hammer
    /// comes from ToolStateVisitor.
    /// </summary>
    public override void Visit(FixState state)
    {
        LastState = state;
        _characterAnimator.SetBool(_repair, true);
        _characterAnimator.SetBool(_extinguish, false);
        _characterAnimator.SetBool(_prepareBow, false);
        _characterAnimator.SetBool(_loadCoal, false);
        _characterAnimator.SetBool(_collectCoal, false);
        _carryMoving = false;   
        _characterAnimator.SetBool(_carryMove, _carryMoving);         
        _model.SetWeapon(EWeapon.NumberOf);
    }

    public override void Visit(BoostingState state)
    {
        _characterAnimator.SetBool(_drumBoosting, true);
    }

    /// <summary>
    /// Starts the heal flag only when entering Heal from another state, and the sound only if it is
    /// not already playing; OnPrimaryStateChanged stops it when Heal is left.
    /// </summary>
    public override void Visit(HealState state)
    {
        if (LastState != BaseState.Factory.Heal)
        {
            var healSound = _sounds[(int)ESound.Heal];
            if (healSound != null && !healSound.IsPlaying)
            {
                PlaySound(ESound.Heal);
            }
            _characterAnimator.SetBool(_heal, true);
        }
    }

    /// <summary>
    /// Treatment drops any current action through Break.
    /// </summary>
    public override void Visit(UnderTreatmentState state)
    {
        Break();
    }

    /// <summary>
    /// For a rider, layer 2 goes to 0 here at once rather than waiting for Update; then all flags
    /// are cleared and Death is triggered.
    /// </summary>
    public override void Visit(DeathState state)
    {
        if (_model.IsRider)
        {
            _characterAnimator.SetLayerWeight(2, 0);
        }

        Break();
        _characterAnimator.SetTrigger(_death);
    }

    /// <summary>
    /// Triggers Death without Break; the death sound plays only when an ActionSceneController
    /// instance exists.
    /// </summary>
    public override void Visit(PrepareDeathState state)
    {
        if (_model.IsRider)
        {
            _characterAnimator.SetLayerWeight(2, 0);
        }

        _characterAnimator.SetTrigger(_death);

        if (ActionSceneController.instance != null)
        {
            PlaySound(ESound.Death);
        }
    }

    public override void Visit(JointFixState state)
    {
        LastState = state;
        _characterAnimator.SetBool(_useJoint, true);
        _model.SetWeapon(EWeapon.NumberOf);        
    }

    /// <summary>
    /// The sound starts only when entering from another state and is stopped by
    /// OnPrimaryStateChanged on leaving; coal, turret and carry poses end here.
    /// </summary>
    public override void Visit(ExtinguishState state)
    {
        if (LastState != BaseState.Factory.Extinguish)
        {
            PlaySound(ESound.Extinguish);
        }

        _characterAnimator.SetBool(_loadCoal, false);
        _characterAnimator.SetBool(_collectCoal, false);
        _characterAnimator.SetBool(_turretShot, false);
        _characterAnimator.SetBool(_turretReload, false);
        _carryMoving = false;
        _characterAnimator.SetBool(_carryMove, _carryMoving);         

        _characterAnimator.SetBool(_extinguish, true);             
        _model.SetWeapon(EWeapon.NumberOf);      
    }

    /// <summary>
    /// Detach reuses the UseJoint pose; its sound likewise plays only on entry.
    /// </summary>
    public override void Visit(DetachState state)
    {
        if (LastState != BaseState.Factory.Detach)
        {
            PlaySound(ESound.Detach);
        }

        _characterAnimator.SetBool(_useJoint, true);
        _model.SetWeapon(EWeapon.NumberOf);        
    }

    /// <summary>
    /// Digging marks the character as carrying at once, so a later OnPrimaryStateChangedDistinct
    /// shows the loaded shovel.
    /// </summary>
    public override void Visit(CollectCoalState state)
    {
        _model.SetWeapon(EWeapon.NumberOf);
        _characterAnimator.SetBool(_collectCoal, true);
        _characterAnimator.SetBool(_loadCoal, false);
        _carryMoving = true;
        _characterAnimator.SetBool(_carryMove, _carryMoving);
    }

    /// <summary>
    /// Carrying stays on while cargo remains and stops at zero mass.
    /// </summary>
    public override void Visit(LoadCoalState state)
    {
        _model.SetWeapon(EWeapon.NumberOf);
        _carryMoving = _model.CargoMass > 0;
        _characterAnimator.SetBool(_loadCoal, true);
        _characterAnimator.SetBool(_collectCoal, false);
        _characterAnimator.SetBool(_carryMove, _carryMoving);
    }

    /// <summary>
    /// Stun is a held bool plus a one-shot PrepareStun trigger; the NoneState visit clears the
    /// bool.
    /// </summary>
    public override void Visit(StunState state)
    {
        _characterAnimator.SetBool(_stun, true);
        _characterAnimator.SetTrigger(_prepareStun);
    }

    /// <summary>
    /// Must be called when the view goes away: it removes the three handlers added in the
    /// constructor and destroys every loaded sound, skipping null slots.
    /// </summary>
    public void OnDestroy()
    {
        _model.OnPrimaryStateChanged -= OnPrimaryStateChanged;
        _model.OnPrimaryStateChangedDistinct -= OnPrimaryStateChangedDistinct;
        _model.OnSecondaryStateChanged -= OnSecondaryStateChanged;

        for (var sound = (int)ESound.Selected; sound < (int)ESound.NumOfSounds; ++sound)
        {
            if (_sounds[sound] != null) _sounds[sound].Destroy();
        }
    }

    /// <summary>
    /// Per-state tool and weapon choice, run from OnPrimaryStateChangedDistinct after the
    /// role-based default; as a nested class it calls the outer class's private SetTool and _model
    /// directly.
    /// </summary>
    private class ToolStateVisitor : BaseStateVisitor
    {
        private readonly AnimatedCharacterView _characterView;

        public ToolStateVisitor(AnimatedCharacterView characterView)
        {
            _characterView = characterView;
        }

        /// <summary>
        /// Idle shows the primary weapon only when Game.IsAction is true, otherwise NumberOf.
        /// </summary>
        public override void Visit(IdleState state)
        {
            _characterView.SetTool(ETool.None);
            var weapon = Game.IsAction ? EWeapon.PrimaryWeapon : EWeapon.NumberOf;
            _characterView._model.SetWeapon(weapon);
        }

        public override void Visit(FixState state)
        {
            _characterView.SetTool(ETool.Hammer);
            _characterView._model.SetWeapon(EWeapon.NumberOf);
        }

        public override void Visit(JointFixState state)
        {
            _characterView.SetTool(ETool.Hammer);
            _characterView._model.SetWeapon(EWeapon.NumberOf);
        }

        public override void Visit(ExtinguishState state)
        {
            _characterView.SetTool(ETool.Extinguisher);
            _characterView._model.SetWeapon(EWeapon.NumberOf);
        }

        public override void Visit(DetachState state)
        {
            _characterView.SetTool(ETool.Hammer);
            _characterView._model.SetWeapon(EWeapon.NumberOf);
        }

        public override void Visit(CollectCoalState state)
        {
            _characterView.SetTool(ETool.Shovel);
            _characterView._model.SetWeapon(EWeapon.NumberOf);
        }
        public override void Visit(LoadCoalState state)
        {
            _characterView.SetTool(ETool.ShovelWithCoal);
            _characterView._model.SetWeapon(EWeapon.NumberOf);
        }

        public override void Visit(BoostingState state)
        {
            _characterView.SetTool(ETool.None);
            _characterView._model.SetWeapon(EWeapon.NumberOf);
        }

        /// <summary>
        /// The Revolver tool appears only for a two-handed revolver view; any other ranged weapon
        /// shows no tool. PistolShotState repeats the same rule.
        /// </summary>
        public override void Visit(PreparePistolShotState state)
        {
            var weapon = ETool.None;
            if (_characterView._model.RangedWeapon != null && _characterView._model.RangedWeapon.WeaponType == EWeaponType.Revolver)
            {
                if (_characterView._model.RangedWeapon.IsTwoHandsView)
                {
                    weapon = ETool.Revolver;
                }
            }
            _characterView.SetTool(weapon);
            _characterView._model.SetWeapon(EWeapon.PrimaryWeapon);
        }

        public override void Visit(PistolShotState state)
        {
            var weapon = ETool.None;
            if (_characterView._model.RangedWeapon != null && _characterView._model.RangedWeapon.WeaponType == EWeaponType.Revolver)
            {
                if (_characterView._model.RangedWeapon.IsTwoHandsView)
                {
                    weapon = ETool.Revolver;
                }
            }

            _characterView.SetTool(weapon);
            _characterView._model.SetWeapon(EWeapon.PrimaryWeapon);
        }

        public override void Visit(PrepareMeleeState state)
        {
            _characterView.SetTool(ETool.None);
            _characterView._model.SetWeapon(EWeapon.MeleeWeapon);
        }

        public override void Visit(KnifeAttackState state)
        {
            _characterView.SetTool(ETool.None);
            _characterView._model.SetWeapon(EWeapon.MeleeWeapon);
        }

        /// <summary>
        /// Each turret state hides every tool and sets NumberOf.
        /// </summary>
        public override void Visit(GatlingTurretShotState state)
        {
            _characterView.SetTool(ETool.None);
            _characterView._model.SetWeapon(EWeapon.NumberOf);
        }

        public override void Visit(GatlingTurretReloadState state)
        {
            _characterView.SetTool(ETool.None);
            _characterView._model.SetWeapon(EWeapon.NumberOf);
        }

        public override void Visit(CannonTurretShotState state)
        {
            _characterView.SetTool(ETool.None);
            _characterView._model.SetWeapon(EWeapon.NumberOf);
        }

        public override void Visit(CannonTurretReloadState state)
        {
            _characterView.SetTool(ETool.None);
            _characterView._model.SetWeapon(EWeapon.NumberOf);
        }

        public override void Visit(HowitzerTurretShotState state)
        {
            _characterView.SetTool(ETool.None);
            _characterView._model.SetWeapon(EWeapon.NumberOf);
        }

        public override void Visit(HowitzerTurretReloadState state)
        {
            _characterView.SetTool(ETool.None);
            _characterView._model.SetWeapon(EWeapon.NumberOf);
        }

        public override void Visit(CannonTurretAdvancedShotState state)
        {
            _characterView.SetTool(ETool.None);
            _characterView._model.SetWeapon(EWeapon.NumberOf);
        }
    }

    /// <summary>
    /// Values are indices into _tools; the None slot is never filled, and NumOfTools must stay last
    /// because it sizes the array and bounds the loop in SetTool.
    /// </summary>
    private enum ETool
    {
        None,
        Hammer,
        Shovel,
        ShovelWithCoal,
        Extinguisher,
        Rammer,
        Revolver,
        NumOfTools
    }

    /// <summary>
    /// Created before the constructor body runs, even though it is declared last.
    /// </summary>
    private readonly GameObject[] _tools = new GameObject[(int) ETool.NumOfTools];
}
