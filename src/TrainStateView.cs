/*
 * Plays train-wide sounds: a blow sound when the train enters DeathState, and an ambient sound at
 * random intervals driven by Update. It listens to the train's state event through the visitor
 * pattern, and OnDestroy releases the loaded sounds.
 */
using UnityEngine;

public class TrainStateView : BaseStateVisitor
{
    private enum ESound
    {
        Ambient,
        Blow,
        NumOfSounds
    }

    private readonly Transform _transform;

    private float _lastAmbientSoundTime;

    private readonly Sound[] _sounds = new Sound[(int) ESound.NumOfSounds];

    public TrainStateView(Transform carriageTransform, Train model)
    {
        _transform = carriageTransform;

        model.OnPrimaryStateChanged += OnStateChanged;

        LoadSounds();
        // The first ambient sound plays 15 to 29 seconds after construction, not right away.
        _lastAmbientSoundTime = NextAmbientTime;
    }

    public void Update()
    {

        if (_lastAmbientSoundTime < Time.time)
        {
            SoundHelper.PlaySound(_sounds, ESound.Ambient);
            _lastAmbientSoundTime = NextAmbientTime;
        }
    }

    private float NextAmbientTime {
        get{
            // Both arguments are ints, so Unity returns a whole number below the upper bound. For
            // example, at Time.time 100 the next sound is due between 115 and 129.
            return Time.time + Random.Range(15, 30);
        }
    }

    private void LoadSounds()
    {

        var soundSourceSingle = Preloader.LoadGameObject("Database/System/Sounds/Locomotive/TrainSounds", false);

        var singleSounds = soundSourceSingle != null ? soundSourceSingle.GetComponent<TrainSounds>() : null;

        if (singleSounds == null)
        {
            return;
        }

        SoundHelper.InitSound( _sounds, ESound.Blow, singleSounds.blow, _transform);
        SoundHelper.InitSound( _sounds, ESound.Ambient, singleSounds.ambient, _transform);

    }

    private void OnStateChanged(BaseState newState, BaseState oldState)
    {
        newState.Accept(this);
    }

    /// <summary>
    /// Only DeathState makes a sound; other states fall back to the base visitor.
    /// </summary>
    public override void Visit(DeathState state)
    {
        SoundHelper.PlaySound(_sounds, ESound.Blow);
    }

    public void OnDestroy()
    {
        SoundHelper.Destroy( _sounds);
    }

}
