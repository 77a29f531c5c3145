/*
 * Drives a carriage's animation and sounds from its Carriage model. The constructor subscribes to
 * the model's primary state changes, finds the first Animator under the carriage, and attaches a
 * listener whose piston events choose the chassis sounds. The visitor's Visit methods start and
 * stop the movement, wheel and braking sounds on each state change. Update, called every frame,
 * switches the bridge and turn sounds when the segment kind changes, keeps the animation rate
 * matched to the model's speed, and plays the collision sound. Destroy detaches the piston
 * handlers and releases the sounds, and it runs only once.
 */
using System;
using UnityEngine;

public class AnimatedCarriageView : BaseStateVisitor
{
    private const float FPS = 30f;

    private const float BigWheelRadius = 0.85f;
    /// <summary>
    /// Equals 2 * pi * BigWheelRadius, the distance the big wheel rolls in one turn.
    /// </summary>
    private const float BigWheelCircumference = 5.340708f;

    /// <summary>
    /// One full wheel turn in the animation clip takes this many frames at FPS.
    /// </summary>
    private const int WheelOneCycleRotationFramesCount = 50;

    // Animation.length = WheelOneCycleRotationFramesCount / FPS
    private const float AminationPlayCycleTime = 1.6666666f;

    /// <summary>
    /// Works out to 5.340708 * 30 / 50, about 3.2044 units per second: the carriage speed at which
    /// the animation at rate 1 rolls the wheels without sliding.
    /// </summary>
    private const float AnimationMovementSpeed = (BigWheelCircumference * FPS) / WheelOneCycleRotationFramesCount;

    private readonly Carriage _model;
    private readonly Animator _carriageAnimator;
    private readonly Transform _transform;

    /// <summary>
    /// Guards Destroy, so a second call does nothing.
    /// </summary>
    private bool _isDestroyed;

    #region Sounds

    private enum ESound
    {
        SlowMovementA,
        SlowMovementB,
        MediumMovementA,
        MediumMovementB,
        FastMovementA,
        FastMovementB,
        FastMovementC,
        FastMovementD,
        StartMovement,
        SlowMovementSteamA,
        SlowMovementSteamB,
        MediumMovementSteamA,
        MediumMovementSteamB,
        FastMovementSteamA,
        FastMovementSteamB,
        FastMovementSteamC,
        FastMovementSteamD,
        Wheels,
        Braking,
        Turn,
        OnBridge,
        Collision,
        NumOfSounds
    }

    /// <summary>
    /// Holds one slot per ESound value, indexed by casting the enum; NumOfSounds only sets the
    /// array size.
    /// </summary>
    private readonly Sound[] _sounds = new Sound[(int)ESound.NumOfSounds];

    /// <summary>
    /// Stays null until InitCarriageSounds runs, and PlayChassisSound checks it to skip piston
    /// events.
    /// </summary>
    private CarriageSounds _soundsDesc;

    private float _soundLastTime;
    /// <summary>
    /// _soundD alternates the two fast chassis clips on each side of the carriage.
    /// </summary>
    private bool _soundB;
    private bool _soundC;
    private bool _soundD;

    #endregion Sounds

    /// <summary>
    /// Starts at the enum's default value, so the first Update acts only if the first segment has a
    /// different kind.
    /// </summary>
    private ERailroadSegmentKind _lastSegmentKind;

    public AnimatedCarriageView(Transform carriageTransform, Carriage model)
    {
        _isDestroyed = false;

        _transform = carriageTransform;
        _model = model;

        _model.OnPrimaryStateChanged += OnStateChanged;

        // The true argument also searches inactive children, and only the first Animator found is
        // used.
        var animators = _transform.GetComponentsInChildren<Animator>(true);
        if (animators.Length > 0)
        {
            _carriageAnimator = animators[0];
            // The listener sits on the animator's GameObject so it receives that animator's
            // events. With no animator it stays null and no piston sounds ever play.
            AnimationListener = _carriageAnimator.gameObject.AddComponent<LocomotiveAnimationListener>();
            AnimationListener.OnLeftPistonOut += OnLeftPistonOut;
            AnimationListener.OnRightPistonOut += OnRightPistonOut;
        }

        // Runs last because LoadSounds reads _model and _transform, which are set above.
        LoadSounds();
    }

    public LocomotiveAnimationListener AnimationListener { get; private set; }

	public void Update(float dTime)
	{
	    if (_model == null)
	        return;

        var segmentKind = Landscape.instance.Railroad[_model.Data.SegmentId].Kind;

        // The sounds change only when the kind changes. Bridge and turn sounds exclude each other,
        // and any other kind stops both.
        if (_lastSegmentKind != segmentKind)
	    {
            switch (segmentKind)
            {
                case ERailroadSegmentKind.Bridge:
                    SoundHelper.StopSound(_sounds, ESound.Turn);
                    SoundHelper.PlaySound(_sounds, ESound.OnBridge);
                    break;
                case ERailroadSegmentKind.Turn:
                    SoundHelper.StopSound(_sounds, ESound.OnBridge);
                    SoundHelper.PlaySound(_sounds, ESound.Turn);
                    break;
                default:
                    SoundHelper.StopSound(_sounds, ESound.Turn);
                    SoundHelper.StopSound(_sounds, ESound.OnBridge);
                    break;
            }

            _lastSegmentKind = segmentKind;
        }

	    var userTrain = Train.userTrain;

	    // Needs timeScale above zero because the next line divides by it.
	    if (_carriageAnimator != null && Time.timeScale > 0)
	    {
	        // The two timeScale factors cancel, so the animator rate is |Speed| / 3.2044. For
	        // example, a speed of 6.4 gives a rate of about 2, and reverse motion is shown by the
	        // IsReverseMoving flag, not by a negative rate.
	        var carriageSpeedFraction = _model.Speed / (AnimationMovementSpeed) / Time.timeScale;
	        var carriageSpeed = Math.Abs(_model.Speed);

            _carriageAnimator.speed = Mathf.Abs(Time.timeScale * carriageSpeedFraction);
	        _carriageAnimator.SetBool("IsReverseMoving", _model.MovingForce < 0);
	        _carriageAnimator.SetFloat("Speed", carriageSpeed);

	        if (userTrain != null)
	        {
	            // Divides this carriage's signed speed by the user train's maximum speed, so the
	            // value is negative when the carriage moves backwards.
	            _carriageAnimator.SetFloat("ShakeForce", _model.Speed / userTrain.Movement.MaxSpeed);
	        }
	    }

		if (userTrain != null && userTrain.Movement != null && userTrain.Movement.hasCollisionWithObstacle)
		{
			// Clearing the flag makes each collision sound only once, and it plays only from the
			// first carriage view whose Update sees the flag set.
			userTrain.Movement.hasCollisionWithObstacle = false;
			SoundHelper.PlaySound(_sounds, ESound.Collision);
		}
	}


    private void LoadSounds()
    {
        var uriName = _model.SoundUri;
        // If the URI is empty, no sounds are set up and _soundsDesc stays null.
        if (!string.IsNullOrEmpty(uriName))
        {
            var obj = Preloader.LoadGameObject(uriName, false);
            if (obj == null)
            {
                Debug.LogWarning("Can't instantiate sound from URI: " + uriName);
                return;
            }

            var locomotiveSounds = obj.GetComponent<LocomotiveSounds>();
            var usesLocomotiveSounds = locomotiveSounds != null;

            #region Init sounds

            // Only locomotive sound sets register StartMovement and, further down, Braking. The
            // locomotive set is then passed on as a CarriageSounds, so it supplies the shared
            // clips too.
            if (usesLocomotiveSounds)
            {
                SoundHelper.InitSound(_sounds, ESound.StartMovement, locomotiveSounds.startMovement,
                    _transform, () => _model.NormalizedSpeed);

                InitCarriageSounds(locomotiveSounds);
            }
            else
            {
                var sounds = obj.GetComponent<CarriageSounds>();
                InitCarriageSounds(sounds);
            }

            // This shared asset provides the braking, turn and bridge clips for every carriage. If
            // it fails to load, those slots are left unset.
            var soundObj = Preloader.LoadGameObject("Database/System/Sounds/Locomotive/TrainSounds", false);
            var trainSounds = soundObj != null ? soundObj.GetComponent<TrainSounds>() : null;

            if (trainSounds != null)
            {
                if (usesLocomotiveSounds)
                {
                    // The braking sound is given the model's Deceleration as its parameter, not
                    // its speed.
                    SoundHelper.InitSound(_sounds, ESound.Braking, trainSounds.braking, 
                        _transform, () => _model.Deceleration);    
                }

                SoundHelper.InitSound(_sounds, ESound.Turn, trainSounds.turn, _transform, () => _model.NormalizedSpeed);
                SoundHelper.InitSound(_sounds, ESound.OnBridge, trainSounds.onBridge, _transform, () => _model.NormalizedSpeed);
            }

            #endregion Init sounds
        }
    }

    private void InitCarriageSounds(CarriageSounds sounds)
    {
        // The chassis and collision clips get no parameter getter, unlike the steam and wheel
        // clips below.
        SoundHelper.InitSound(_sounds, ESound.SlowMovementA, sounds.slowMovementA, _transform);
        SoundHelper.InitSound(_sounds, ESound.SlowMovementB, sounds.slowMovementB, _transform);

        SoundHelper.InitSound(_sounds, ESound.MediumMovementA, sounds.mediumMovementA, _transform);
        SoundHelper.InitSound(_sounds, ESound.MediumMovementB, sounds.mediumMovementB, _transform);

        SoundHelper.InitSound(_sounds, ESound.FastMovementA, sounds.fastMovementA, _transform);
        SoundHelper.InitSound(_sounds, ESound.FastMovementB, sounds.fastMovementB, _transform);
        SoundHelper.InitSound(_sounds, ESound.FastMovementC, sounds.fastMovementC, _transform);
        SoundHelper.InitSound(_sounds, ESound.FastMovementD, sounds.fastMovementD, _transform);

        SoundHelper.InitSound(_sounds, ESound.Collision, sounds.collision, _transform);

        // The steam volume modifier is copied onto each steam clip before those clips are passed
        // to InitSound below.
        sounds.slowMovementSteamA.volumeModifier = sounds.steamVolumeModifier;
        sounds.slowMovementSteamB.volumeModifier = sounds.steamVolumeModifier;

        sounds.mediumMovementSteamA.volumeModifier = sounds.steamVolumeModifier;
        sounds.mediumMovementSteamB.volumeModifier = sounds.steamVolumeModifier;

        sounds.fastMovementSteamA.volumeModifier = sounds.steamVolumeModifier;
        sounds.fastMovementSteamB.volumeModifier = sounds.steamVolumeModifier;
        sounds.fastMovementSteamC.volumeModifier = sounds.steamVolumeModifier;
        sounds.fastMovementSteamD.volumeModifier = sounds.steamVolumeModifier;

        SoundHelper.InitSound(_sounds, ESound.SlowMovementSteamA, sounds.slowMovementSteamA,
            _transform, () => _model.NormalizedSpeed);
        SoundHelper.InitSound(_sounds, ESound.SlowMovementSteamB, sounds.slowMovementSteamB,
            _transform, () => _model.NormalizedSpeed);

        SoundHelper.InitSound(_sounds, ESound.MediumMovementSteamA, sounds.mediumMovementSteamA,
            _transform, () => _model.NormalizedSpeed);
        SoundHelper.InitSound(_sounds, ESound.MediumMovementSteamB, sounds.mediumMovementSteamB,
            _transform, () => _model.NormalizedSpeed);

        SoundHelper.InitSound(_sounds, ESound.FastMovementSteamA, sounds.fastMovementSteamA, 
            _transform, () => _model.NormalizedSpeed);
        SoundHelper.InitSound(_sounds, ESound.FastMovementSteamB, sounds.fastMovementSteamB, 
            _transform, () => _model.NormalizedSpeed);
        SoundHelper.InitSound(_sounds, ESound.FastMovementSteamC, sounds.fastMovementSteamC, 
            _transform, () => _model.NormalizedSpeed);
        SoundHelper.InitSound(_sounds, ESound.FastMovementSteamD, sounds.fastMovementSteamD, 
            _transform, () => _model.NormalizedSpeed);

        SoundHelper.InitSound(_sounds, ESound.Wheels, sounds.wheels, _transform, () => _model.NormalizedSpeed);

        // Assigned last, so PlayChassisSound stays disabled until every slot above is set up.
        _soundsDesc = sounds;
    }

    #region State transitions

    private void OnStateChanged(BaseState newState, BaseState oldState)
    {
        // Double dispatch: the new state calls back the Visit overload that matches its type. The
        // old state is ignored.
        newState.Accept(this);
    }

    public override void Visit(CarriageRollState state)
    {
        // Starting to roll plays the start, wheel and braking sounds together.
        SoundHelper.PlaySound(_sounds, ESound.StartMovement);
        SoundHelper.PlaySound(_sounds, ESound.Wheels);

        SoundHelper.PlaySound(_sounds, ESound.Braking);
    }

    /// <summary>
    /// Stopping ends the looping wheel and braking sounds and plays the start-movement clip again.
    /// </summary>
    public override void Visit(CarriageStopState state)
    {
        SoundHelper.StopSound(_sounds, ESound.Wheels);
        SoundHelper.StopSound(_sounds, ESound.Braking);

        SoundHelper.PlaySound(_sounds, ESound.StartMovement);
    }

    public override void Visit(CarriageDetachedState state)
    {
    }

    #endregion State transitions

    public void OnLeftPistonOut()
    {
        PlayChassisSound(true);
    }

    public void OnRightPistonOut()
    {
        PlayChassisSound(false);
    }

    private void PlayChassisSound(bool isLeftSide)
    {
        // The thresholds are compared with the signed Speed, so any negative speed counts as below
        // the medium threshold and always selects the slow clips. _soundsDesc is set only in
        // InitCarriageSounds, so piston events play nothing when sounds have not loaded.
        if (_soundsDesc == null)
            return;

        // Left-side events play the B clips and right-side events play the A clips in the slow and
        // medium bands.
        if (_model.Speed < _soundsDesc.mediumSpeedThrseshold)
        {
            if (isLeftSide)
            {
                SoundHelper.PlaySound(_sounds, ESound.SlowMovementB);
                SoundHelper.PlaySound(_sounds, ESound.SlowMovementSteamB);
            }
            else
            {
                SoundHelper.PlaySound(_sounds, ESound.SlowMovementA);
                SoundHelper.PlaySound(_sounds, ESound.SlowMovementSteamA);
            }

        }
        else if (_model.Speed < _soundsDesc.fastSpeedThreshold)
        {
            if (isLeftSide)
            {
                SoundHelper.PlaySound(_sounds, ESound.MediumMovementB);
                SoundHelper.PlaySound(_sounds, ESound.MediumMovementSteamB);
            }
            else
            {
                SoundHelper.PlaySound(_sounds, ESound.MediumMovementA);
                SoundHelper.PlaySound(_sounds, ESound.MediumMovementSteamA);
            }
        }
        else
        {
            // Both sides share one _soundD flag in the fast band. With it clear, left plays B and
            // right plays C; with it set, left plays D and right plays A, and each event flips it.
            // So left then right gives B then A, and left then left gives B then D.
            if (!_soundD)
            {
                if (isLeftSide)
                {
                    SoundHelper.PlaySound(_sounds, ESound.FastMovementB);
                    SoundHelper.PlaySound(_sounds, ESound.FastMovementSteamB);
                }
                else
                {
                    SoundHelper.PlaySound(_sounds, ESound.FastMovementC);
                    SoundHelper.PlaySound(_sounds, ESound.FastMovementSteamC);
                }
                _soundD = true;
            }
            else
            {
                if (isLeftSide)
                {
                    SoundHelper.PlaySound(_sounds, ESound.FastMovementD);
                    SoundHelper.PlaySound(_sounds, ESound.FastMovementSteamD);
                }
                else
                {
                    SoundHelper.PlaySound(_sounds, ESound.FastMovementA);
                    SoundHelper.PlaySound(_sounds, ESound.FastMovementSteamA);
                }
                _soundD = false;
            }
        }

    }

    #region Destroy

    public void Destroy()
    {
        if (!_isDestroyed)
        {
            _isDestroyed = true;

            if (AnimationListener != null)
            {
                AnimationListener.OnLeftPistonOut -= OnLeftPistonOut;
                AnimationListener.OnRightPistonOut -= OnRightPistonOut;
            }

            // Wheels is stopped before SoundHelper.Destroy releases the whole array.
            SoundHelper.StopSound(_sounds, ESound.Wheels);
            SoundHelper.Destroy(_sounds);
        }
    }

    public void OnDestroy()
    {
        // Calls Destroy, so whichever of the two runs second does nothing.
        Destroy();
    }

    #endregion Destroy
}
