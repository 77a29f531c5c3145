/*
 * Flips a renderer's material texture through a list of frames, each shown for its own duration,
 * and plays the attached sound each time a run starts. A run repeats a random number of times; the
 * object then shows its original texture for a random pause before starting over, and clicking it
 * skips the pause. The audio volume follows the global sound setting each frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SimpleTextureAnimator : MonoBehaviour
{
    private const int DefaultSequence = 1;

    public SimpleAnimationSequenceDescriptor animationSequence;

    private float _lastTime;
    private float _duration;
    private float _delay;
    private float _delayFrom;
    private float _delayTo;
    private int _currentIndex;
    private int _maxIndex;
    private int _sequence = DefaultSequence;
    private int _maxSequence;

    private Material _mainMaterial;
    private Renderer _renderer;
    private Texture _defaultTexture;

    private SimpleAnimationFrameDescriptor[] _frames;

    private AudioSource _source;
    private float _defaultVolume;

	void Start()
	{
        _source = gameObject.GetComponent<AudioSource>();
        // The source's base volume, scaled later by the global volume.
        _defaultVolume = _source == null ? 0f : _source.volume;

        _renderer = gameObject.GetComponent<Renderer>();
        // Reading material gives this renderer its own instance, so texture changes stay on this
        // object.
        _mainMaterial = _renderer.material;

        _lastTime = 0f;
        _frames = animationSequence.animationFrames;
        _maxIndex = _frames == null ? 0 : _frames.Length;

        _delayFrom = animationSequence.delay;
        _delayTo = animationSequence.delayTo;
        _maxSequence = animationSequence.sequenceMax;

        _delay = GetRange(_delayFrom, _delayTo);
        // Int Random.Range excludes its top, so sequenceMax 3 gives 1 or 2 runs, and a sequenceMax
        // of 1 or less gives 1.
        _sequence = GetRange(DefaultSequence, _maxSequence);

        if (_maxIndex > 0)
        {
            // Kept to show during pauses.
            _defaultTexture = _mainMaterial.mainTexture;
        }
    }

    private static float Volume(float defaultVolume)
    {
        // For example, a global volume of 0.5 and a base of 0.8 give 0.4; with sound off the
        // result is 0.
        return (SoundManager.SoundOn ? SoundManager.SoundVolume : 0f) * defaultVolume;
    }
    
    
    private static float GetRange(float from, float to)
    {
        // Float Random.Range includes both ends; an empty or reversed range returns from.
        return (to - from > 0f ? UnityEngine.Random.Range(@from, to) : @from);
    }

    private static int GetRange(int from, int to)
    {
        return (to - @from > 0 ? UnityEngine.Random.Range(@from, to) : @from);
    }

    void OnMouseDown()
    {
        // A click cuts the pause short.
        if (_delay > 0)
        {
            _delay = 0;
        }
    }

    void Update()
    {
        if (_frames == null)
        {
            return;
        }

        float volume = Volume(_defaultVolume);
        if (_source != null && !Mathf.Approximately(_source.volume, volume))
        {
            _source.volume = volume;
        }

        if (_delay > 0)
        {
            // The pause counts game time, while frames are timed by real time.
            _delay -= GameTime.time.DeltaTime;
            return;
        }
        
        float realtimeSinceStartup = GameTime.time.RealtimeSinceStartup;
        // _duration is 0 at first, so the first frame shows as soon as the pause ends.
        if (realtimeSinceStartup - _lastTime >= _duration)
        {
            _lastTime = realtimeSinceStartup;
            if (_maxIndex > 0)
            {
                if (_currentIndex >= _maxIndex)
                {
                    _currentIndex = 0;

                    // One run has finished; when none are left, a new run count and pause are
                    // drawn.
                    _sequence --;
                    if (_sequence <= 0)
                    {
                        _sequence = GetRange(DefaultSequence, _maxSequence);
                        _delay = GetRange(_delayFrom, _delayTo);
                        // With a zero pause it falls through and starts frame 0 at once; otherwise
                        // the original texture shows during the wait.
                        if (_delay > 0)
                        {
                            _mainMaterial.mainTexture = _defaultTexture;
                            return;
                        }
                    }
                }
                // Restarts the sound at the first frame of every run.
                if (_currentIndex == 0 && _source != null) 
                {
                    if (_source.isPlaying)
                        _source.Stop();
                    _source.volume = volume;
                    _source.Play();
                }

                SimpleAnimationFrameDescriptor description = _frames[_currentIndex++];
                _mainMaterial.mainTexture = description.texture;

                _duration = description.duration;
            }
        }
    }
}
