/*
 * Plays the clips of one SoundDesc through AudioSources borrowed from Game.soundManager, keeping a
 * private copy of the description. The constructor registers the instance with the manager and
 * Destroy unregisters it. Play starts at once or schedules a delay. Update must be called
 * repeatedly: it starts delayed playback, refreshes volume and chains the next clip when one ends.
 * Volume is the base volume times a curve value times the parent volume, clamped to 0..1. Stop
 * hands the source to the manager to fade out.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Simple audio clip container with fade support.
/// </summary>
public class Sound
{
    /// <summary>
    /// The key provider supplies the input to desc.volumeModifier. The volume provider replaces the
    /// global SoundManager volume as the parent volume.
    /// </summary>
    public delegate float VolumeKeyProvider();

    public delegate float VolumeProvider();

    private readonly SoundDesc _desc;
    private AudioSource _audio;
    private float _baseVolume;
    private bool _isPlaying;
    private bool _isPaused;
    private int _lastPlayedIndex;
    private readonly Transform _parent;
    private readonly VolumeKeyProvider _volumeKeyProvider;
    private readonly VolumeProvider _volumeProvider;

    private bool _isDelayed;
    private float _timeToPlay;

    public Sound(SoundDesc desc, Transform root, VolumeKeyProvider volumeKeyProvider = null, VolumeProvider volumeProvider = null)
    {
        _volumeKeyProvider = volumeKeyProvider;
        _volumeProvider = volumeProvider;
        if (desc.sounds == null || desc.sounds.Length == 0)
        {
            Debug.LogWarning("There are no sound clips in SoundDesc for " + root.name);
        }

        // The copy constructor allocates a new clip array, so the shuffling and reversing in
        // NextClip reorder this copy and leave the caller's SoundDesc untouched.
        _desc = new SoundDesc(desc);
        _parent = root;
        // -1 means no clip has been played yet, so NextClip's next index is 0 and it treats that
        // call as the first.
        _lastPlayedIndex = -1;

        Game.soundManager.Add(this);
    }

    public bool IsFading { get; set; }

    public AudioClip CurrentClip { get; private set; }

    public AudioSource AudioSource
    {
        get { return _audio; }
    }

    private float ParentVolume
    {
        get
        {
            if (_volumeProvider != null)
            {
                return _volumeProvider();
            }

            return SoundManager.SoundOn ? SoundManager.SoundVolume : 0;
        }
    }

    public bool IsPlaying
    {
        get { return _isPlaying; }
    }

    public void Destroy()
    {
        if (Game.soundManager != null)
        {
            Game.soundManager.Remove(this, false);
        }
    }

    /// <summary>
    /// Advances _lastPlayedIndex and returns that clip, or null when there are no clips or the list
    /// has ended without looping. RandomOne picks a random start on the first call. RandomAll
    /// reshuffles on the first call and on each wrap. For example, with 3 clips and last index 2, i
    /// becomes 3, counts as finished, reshuffles when looped, and wraps to 3 % 3 = 0.
    /// </summary>
    private AudioClip NextClip()
    {
        int clipsCount = _desc.sounds.Length;

        if (clipsCount > 0)
        {
            int i = _lastPlayedIndex + 1;
            bool firstTime = i == 0;
            bool finished = i >= clipsCount;

            if (finished && !_desc.looped)
            {
                return null;
            }

            if (firstTime && _desc.playMode == SoundDesc.PlayMode.RandomOne)
            {
                i = Random.Range(0, clipsCount);
            } else if (clipsCount > 1 && _desc.playMode == SoundDesc.PlayMode.RandomAll && (firstTime || finished))
            {
                AudioClip lastClip = _desc.sounds[clipsCount - 1];

                _desc.sounds.Randomize();

                // If the shuffle put the clip just played first, reversing the array moves it
                // last, so the same clip is not heard twice in a row across a wrap.
                if (finished && lastClip == _desc.sounds[0])
                {
                    _desc.sounds = _desc.sounds.Reverse().ToArray();
                }
            }

            _lastPlayedIndex = i % clipsCount;

            return _desc.sounds[_lastPlayedIndex];
        }

        return null;
    }

    public bool Pause
    {
        set
        {
            // Pausing is ignored when nothing is playing, and resuming is ignored when not paused.
            if (value && !_isPlaying || (!value && !_isPaused))
                return;

            if (_audio)
            {
                if (value)
                {
                    _audio.Pause();
                }
                else
                {
                    _audio.Play();
                }
            }

            _isPaused = value;
        }
    }

    /// <summary>
    /// Releases any previous source, then borrows a new one. It returns null if none is available
    /// or if NextClip has no clip, handing the new source back in that case. _isPlaying becomes
    /// true only on success.
    /// </summary>
    private AudioSource PlayInternal(AudioSource audio)
    {
        if (audio)
        {
            Game.soundManager.Release(audio, true);
        }

        audio = Game.soundManager.GetAudioSource();
        if (audio == null)
        {
            return null;
        }

        CurrentClip = NextClip();
        if (CurrentClip == null)
        {
            Game.soundManager.Release(audio, false);
            return null;
        }

        if (_desc == null)
            return null;

        // The base volume is drawn again for every clip started, so random volume varies from clip
        // to clip.
        _baseVolume = _desc.randomVolume ? Random.Range(_desc.minVolume, _desc.maxVolume) : _desc.maxVolume;

        if (_desc.randomPitch)
        {
            audio.pitch = Random.Range(_desc.minPitch, _desc.maxPitch);
        }

        // Only looped RandomOne relies on AudioSource looping to repeat its single chosen clip;
        // the other modes are advanced clip by clip from Update.
        audio.loop = _desc.playMode == SoundDesc.PlayMode.RandomOne && _desc.looped;
        audio.enabled = true;
        audio.clip = CurrentClip;
        audio.Play();
        audio.volume = _volume();

        _isPlaying = true;

        return audio;
    }

    private float _volume()
    {
        var volumeMod = 1f;
        if (_volumeKeyProvider != null)
        {
            volumeMod = _desc.volumeModifier.Evaluate(_volumeKeyProvider());
        }

        // For example, base 0.8, curve value 0.5 and parent volume 1 give 0.4; any product above 1
        // is clamped to 1.
        return Mathf.Clamp01(_baseVolume * volumeMod * ParentVolume);
    }

    public void PlayAt(ref Vector3 pos)
    {
        _audio = PlayInternal(_audio);
        if (_audio != null)
        {
            _audio.transform.position = pos;
        }
    }

    /// <summary>
    /// Resets the clip sequence and adds desc.delayTime to the requested delay; for example, 0.5
    /// plus 1 starts playback 1.5 real seconds later from Update. Immediate playback is parented to
    /// the root and faded in over fadeInTime, but the delayed path in Update starts without FadeIn.
    /// </summary>
    public void Play(float delay = 0)
    {
        _lastPlayedIndex = -1;
        delay += _desc.delayTime;

        if (delay > 0)
        {
            // realtimeSinceStartup is unaffected by Time.timeScale, so delays still elapse while
            // the game is paused or slowed.
            _timeToPlay = Time.realtimeSinceStartup + delay;
            _isDelayed = true;
        }
        else
        {
            _audio = PlayInternal(_audio);
            if (_audio != null)
            {
                _audio.transform.parent = _parent;
                _audio.transform.localPosition = Vector3.zero;

                if (Game.soundManager != null)
                    Game.soundManager.FadeIn(this, _volume(), _desc.fadeInTime);
            }
        }
    }

    /// <summary>
    /// Returns fadeOutTime so a caller can tell how long the fade lasts. The source is passed to
    /// FadeOut only when playing.
    /// </summary>
    public float Stop()
    {
        if (_isPlaying)
        {
            _isPlaying = false;
            if (Game.soundManager != null)
                Game.soundManager.FadeOut(_audio, _desc.fadeOutTime);
        }

        // The reference is dropped in every case, so Update stops tracking this source and a later
        // Play borrows a fresh one.
        _audio = null;

        return _desc.fadeOutTime;
    }

    public void Update()
    {
        if (_isDelayed && _timeToPlay < Time.realtimeSinceStartup)
        {
            _audio = PlayInternal(_audio);
            if (_audio != null)
            {
                _audio.transform.parent = _parent;
                _audio.transform.localPosition = Vector3.zero;
            }

            _isDelayed = false;
        }

        if (_audio == null)
            return;

        var isPlaying = _audio.isPlaying;
        // While IsFading is set, volume is left to the fade driven from outside and not
        // overwritten here.
        if (isPlaying && !IsFading)
        {
            var volumeMod = 1f;
            if (_volumeKeyProvider != null)
            {
                volumeMod = _desc.volumeModifier.Evaluate(_volumeKeyProvider());
            }

            _audio.volume = Mathf.Clamp01(_baseVolume * volumeMod * ParentVolume);
            if (_isPlaying)
                return;
        }

        // The current clip has ended on its own while not paused. All and RandomAll try the next
        // clip; RandomOne, or a list with no next clip, releases the source and marks the sound
        // stopped.
        if (_isPlaying && !isPlaying && !_isPaused)
        {
            if (_desc.playMode != SoundDesc.PlayMode.RandomOne)
            {
                _audio = PlayInternal(_audio);
                if (_audio != null)
                {
                    _audio.transform.parent = _parent;
                    _audio.transform.localPosition = Vector3.zero;
                    return;
                }
            }

            _isPlaying = false;
            Game.soundManager.Release(_audio, false);
            _audio = null;
        }
    }
}
