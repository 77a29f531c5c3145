/*
 * Plays locomotive sounds in response to the engine's primary state changes. It subscribes to the
 * model's state event and dispatches each new state back to itself through the visitor. Only
 * speed-up, whistle and hand-brake states make a sound. Sounds load once at construction, and
 * OnDestroy releases them.
 */
using UnityEngine;

public class TrainEngineStateView : BaseStateVisitor
{
    private enum ESound
    {
        ShortWhistle,
        LongWhistle,
        HandleBrake,
        Speedup,
        NumOfSounds
    }

    private readonly TrainEngine _model;
    private readonly Transform _transform;

    /// <summary>
    /// Has one slot for each ESound value, indexed by the enum. Any slot left unset stays null.
    /// </summary>
    private readonly Sound[] _sounds = new Sound[(int) ESound.NumOfSounds];

    public TrainEngineStateView(Transform carriageTransform, TrainEngine model)
    {
        _transform = carriageTransform;
        _model = model;
        _model.OnPrimaryStateChanged += OnStateChanged;
        LoadSounds();
    }

    private void LoadSounds()
    {
        string soundUri = _model.SoundUri;

        if (string.IsNullOrEmpty(soundUri))
        {
            // If the engine has no sound URI, nothing loads, including the shared hand-brake and
            // speed-up sounds further down.
            return;
        }

        var soundSource = Preloader.LoadGameObject(soundUri, false);

        if (soundSource == null)
        {
            Debug.LogWarning( "Can't instantiate sound from URI: " + soundUri);
            return;
        }
        
        var engineSounds = soundSource.GetComponent<EngineSounds>();

        if (engineSounds == null)
        {
            // Returning here also skips the shared train sounds, so an engine without EngineSounds
            // gets no sounds at all.
            return;
        }

        SoundHelper.InitSound( _sounds, ESound.LongWhistle, engineSounds.longWhistle, _transform);
        SoundHelper.InitSound( _sounds, ESound.ShortWhistle, engineSounds.shortWhistle, _transform);

        var soundSourceSingle = Preloader.LoadGameObject("Database/System/Sounds/Locomotive/TrainSounds", false);

        var singleSounds = soundSourceSingle != null ? soundSourceSingle.GetComponent<TrainSounds>() : null;

        if (singleSounds == null)
        {
            return;
        }
        SoundHelper.InitSound( _sounds, ESound.HandleBrake, singleSounds.handleBreak, _transform);
        SoundHelper.InitSound( _sounds, ESound.Speedup, singleSounds.speedup, _transform);
    }

    private void OnStateChanged(BaseState newState, BaseState oldState)
    {
        // Double dispatch: the state calls back into the Visit overload that matches its concrete
        // type. States without an overload here fall back to BaseStateVisitor.
        newState.Accept(this);
    }

    public override void Visit(EngineSpeedUpState state)
    {
        SoundHelper.PlaySound(_sounds, ESound.Speedup);
    }

    public override void Visit(WhistleState state)
    {
        SoundHelper.PlaySound(_sounds, ESound.ShortWhistle);
    }

    public override void Visit(HandleBrakingState state)
    {
        // Hand braking plays the long whistle and the brake sound together.
        SoundHelper.PlaySound(_sounds, ESound.LongWhistle);
        SoundHelper.PlaySound(_sounds, ESound.HandleBrake);
    }

    public void OnDestroy()
    {
        SoundHelper.Destroy( _sounds);
    }
}
