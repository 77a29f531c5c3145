/*
 * Drives a transport's Animator and its walk, trot and gallop sounds from the model's state
 * changes. The constructor subscribes to the model's OnPrimaryStateChanged, takes the first
 * Animator found among the children (inactive ones included) and creates the three sounds. Each
 * state change is double-dispatched through Accept into the matching Visit overload. That overload
 * sets the "MoveSpeed" float or fires the "Rear" or "Death" trigger, and starts at most one
 * movement sound. Update copies the model's AnimationSpeed onto the Animator every frame.
 * ValueInterpolation is a separate 0-to-1 ramp that restarts whenever its trigger flag flips.
 */
using UnityEngine;


internal class ValueInterpolation
{
    /// <summary>
    /// Last trigger value seen by Update; a change from this value restarts the ramp.
    /// </summary>
    private bool _trigger;
            
    private readonly float _speedMultiplier;

    public ValueInterpolation(float speed)
    {
                _speedMultiplier = speed;
                Value = 0;
    }

    public float Value { get; private set; }

    /// <summary>
    /// The increment is applied and clamped before the flip check, so a flipped frame still returns
    /// 0. Example: speed 2 and dt 0.1 add 0.2 per call and reach 1 after five calls.
    /// </summary>
    public void Update(float dt, bool trigger)
    {
        Value += dt * _speedMultiplier;
        Value = Mathf.Clamp01(Value);

                if (_trigger != trigger)
        {
                        Value = 0f;
                        _trigger = trigger;
        }
    }
}

public class AnimatedTransportView : BaseStateVisitor
{
    private UnityEngine.Animator _transportAnimator;
    /// <summary>
    /// Hashed once, so later SetFloat and SetTrigger calls avoid string lookups.
    /// </summary>
    readonly int _moveForce = UnityEngine.Animator.StringToHash("MoveSpeed");
    readonly int _rearTrigger = UnityEngine.Animator.StringToHash("Rear");
    readonly int _death = UnityEngine.Animator.StringToHash("Death");
            
    private Transform _transform;
    private Transport _model;

    enum ESound
    {
        Walk,
        Trot,
        Gallop,

        /// <summary>
        /// Only used to size _sounds; each real member indexes one slot.
        /// </summary>
        NumOfSounds
    }

    private Sound[] _sounds = new Sound[(int) ESound.NumOfSounds];

    /// <summary>
    /// The model is optional; without one no state events arrive and Update does nothing. If no
    /// child Animator exists, _transportAnimator stays null and every Visit is a no-op.
    /// </summary>
    public AnimatedTransportView(Transform parent, Transport model = null)
    {
        _transform = parent;
        _model = model;
        if (model != null)
            model.OnPrimaryStateChanged += OnStateChanged;

        var animators = _transform.GetComponentsInChildren<Animator>(true);
        if (animators.Length > 0)
            _transportAnimator = animators[0];
        LoadSounds();
    }

    /// <summary>
    /// True only when an Animator exists, is enabled and has a controller assigned.
    /// </summary>
    private bool AnimatorIsReady
    {
        get { return _transportAnimator != null && _transportAnimator.enabled && _transportAnimator.runtimeAnimatorController != null; }
    }

    public void Update(float dTime)
    {
        if (_model != null && _transportAnimator != null)
        {
            // Not guarded by AnimatorIsReady; only a missing Animator skips the speed update.
            _transportAnimator.speed = _model.AnimationSpeed;
        }
    }

    private void LoadSounds()
    {
        var transportSounds = SpecialModifiers.Context.transportSounds;
                // Each sound gets a callback that returns the model's NormalizedDistToTrain, or 1
                // when there is no model.
                SoundHelper.InitSound(_sounds, ESound.Walk, transportSounds.walk, _transform, () => _model != null ? _model.NormalizedDistToTrain : 1f);
                SoundHelper.InitSound(_sounds, ESound.Trot, transportSounds.trot, _transform, () => _model != null ? _model.NormalizedDistToTrain : 1f);
                SoundHelper.InitSound(_sounds, ESound.Gallop, transportSounds.gallop, _transform, () => _model != null ? _model.NormalizedDistToTrain : 1f);
    }

    private void OnStateChanged(BaseState newState, BaseState oldState)
    {
        newState.Accept(this);
        // Visit already changes sounds for the moving states, but only when the animator is ready.
        // For any other state, this branch stops all three sounds regardless of the animator.
        if (newState != BaseState.Factory.Run && newState != BaseState.Factory.Trot &&
                        newState != BaseState.Factory.Walk)
        {
                        SoundHelper.StopSound(_sounds, ESound.Walk);
                        SoundHelper.StopSound(_sounds, ESound.Trot);
                        SoundHelper.StopSound(_sounds, ESound.Gallop);
        }
    }
            
    public override void Visit(RearState state)
    {
        if (AnimatorIsReady)
        {
            _transportAnimator.SetTrigger(_rearTrigger);
        }
    }

    public override void Visit(DeathState state)
    {
        if (AnimatorIsReady)
        {
            _transportAnimator.SetTrigger(_death);
        }
    }

    public void Destroy()
    {
    }

    public override void Visit(IdleState state)
    {
        if (AnimatorIsReady)
        {
            // Move speeds map to MoveSpeed as idle 0, walk 0.1, trot 0.5 and run 1. Each moving
            // state plays its own sound and stops the other two.
            _transportAnimator.SetFloat(_moveForce, 0f);
                        SoundHelper.StopSound(_sounds, ESound.Walk);
                        SoundHelper.StopSound(_sounds, ESound.Trot);
                        SoundHelper.StopSound(_sounds, ESound.Gallop);
        }
    }

    public override void Visit(WalkState state)
    {
        if (AnimatorIsReady)
        {
            _transportAnimator.SetFloat(_moveForce, 0.1f);

                        SoundHelper.PlaySound(_sounds, ESound.Walk);
                        SoundHelper.StopSound(_sounds, ESound.Trot);
                        SoundHelper.StopSound(_sounds, ESound.Gallop);
        }
    }

    public override void Visit(TrotState state)
    {
        if (AnimatorIsReady)
        {
            _transportAnimator.SetFloat(_moveForce, 0.5f);

                        SoundHelper.StopSound(_sounds, ESound.Walk);
                        SoundHelper.PlaySound(_sounds, ESound.Trot);
                        SoundHelper.StopSound(_sounds, ESound.Gallop);
        }
    }

    public override void Visit(RunState state)
    {
        if (AnimatorIsReady)
        {
            _transportAnimator.SetFloat(_moveForce, 1f);

                        SoundHelper.StopSound(_sounds, ESound.Walk);
                        SoundHelper.StopSound(_sounds, ESound.Trot);
                        SoundHelper.PlaySound(_sounds, ESound.Gallop);
        }
    }
}
