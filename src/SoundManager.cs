/*
 * Plays and pools audio: it tracks registered Sound objects, one music and one ambient track, a
 * table of UI sounds indexed by ESoundUI, and a pool of AudioSource components. CreateSoundRoot
 * must run first, since it builds the static transforms the other methods parent to; Load then
 * fills the UI table and creates TrainSoundObj. Sources leave the free stack through
 * GetAudioSource and return through Release, the playing list or a fade-out, each ending in
 * PushToPool. Update ticks every Sound on each call, but the pool, fades and train sound only for
 * a non-zero dt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class SoundManager
{
    private readonly List<Sound> _sounds;
    /// <summary>
    /// One slot per ESoundUI value, sized from the enum in the constructor, so adding an enum value
    /// grows the table automatically.
    /// </summary>
    private readonly Sound[] _uiSounds;

    /// <summary>
    /// Sources handed out by GetAudioSource and not yet returned; its count plus the free stack's
    /// count names new sources.
    /// </summary>
    private readonly List<AudioSource> _inUsePool;
    /// <summary>
    /// Free sources; being a stack, the most recently returned source is the next one handed out.
    /// </summary>
    private readonly Stack<AudioSource> _pool;

    /// <summary>
    /// Released sources that were still playing; UpdateAudioPool returns each to the pool once it
    /// stops.
    /// </summary>
    private readonly List<AudioSource> _playingPool;
    private readonly List<FadeOutSound> _fadeOutPool;
    private readonly List<FadeInSound> _fadeInPool;

    public SoundManager()
    {
        _inUsePool = new List<AudioSource>();
        _pool = new Stack<AudioSource>();

        _playingPool = new List<AudioSource>();
        _fadeOutPool = new List<FadeOutSound>();
        _fadeInPool = new List<FadeInSound>();

        _sounds = new List<Sound>();
        _uiSounds = new Sound[Enum.GetValues(typeof(ESoundUI)).Length];
    }

    public Sound MusicTrack { get; private set; }
    public Sound AmbientTrack { get; private set; }
    public TrainSound TrainSoundObj { get; private set; }

    public static float SoundVolume
    {
        // Settings persist through Options under fixed keys; 0.5 and 0.333 are the defaults when
        // no value is stored.
        get { return Options.GetFloat("SoundVolume", 0.5F); }
        set { Options.SetFloat("SoundVolume", value); }
    }

    public static float MusicVolume
    {
        get { return Options.GetFloat("MusicVolume", 0.5F); }
        set { Options.SetFloat("MusicVolume", value); }
    }

    public static float AmbientVolume
    {
        get { return Options.GetFloat("AmbientVolume", 0.333f); }
        set { Options.SetFloat("AmbientVolume", value); }
    }

    public static bool SoundOn
    {
        get { return Options.GetBool("SoundOn", true); }
        set { Options.SetBool("SoundOn", value); }
    }

    public static bool MusicOn
    {
        get { return Options.GetBool("MusicOn", true); }
        set { Options.SetBool("MusicOn", value); }
    }

    public static bool AmbientOn
    {
        get { return Options.GetBool("AmbientOn", true); }
        set { Options.SetBool("AmbientOn", value); }
    }

    /// <summary>
    /// Static and assigned only by CreateSoundRoot, so they are shared by every SoundManager
    /// instance.
    /// </summary>
    private static Transform MusicTr { get; set; }
    private static Transform AmbientTr { get; set; }
    private static Transform AudioSourcePoolTr { get; set; }

    public bool Pause
    {
        // Music and ambient tracks are skipped, so pausing gameplay leaves them running.
        set
        {
            for (int i = 0; i < _sounds.Count; i++)
            {
                Sound sound = _sounds[i];
                if (sound == MusicTrack || sound == AmbientTrack)
                {
                    continue;
                }
                _sounds[i].Pause = value;
            }
        }
    }

    public void Load()
    {
        // Nothing is initialised if the prefab has no UISounds component, which also leaves
        // TrainSoundObj null.
        UISounds uiSounds = SpecialModifiersGUI.Context.PrefUISounds.GetComponent<UISounds>();
        if (uiSounds == null)
        {
            return;
        }
        Transform tr = AudioSourcePoolTr;

        SoundHelper.InitSound(_uiSounds, ESoundUI.Purchase, uiSounds.purchase, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.GameWin, uiSounds.gameWin, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.GameOver, uiSounds.gameOver, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.TownClock, uiSounds.townClock, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.TakeLoot, uiSounds.takeLoot, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.Newspaper, uiSounds.newspaper, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.LevelUp, uiSounds.levelUp, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.AddWayPoint, uiSounds.addWayPoint, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.Accident, uiSounds.accident, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.CarriageBreakage, uiSounds.carriageBreakage, tr);

        SoundHelper.InitSound(_uiSounds, ESoundUI.DragAndDrop, uiSounds.dragAndDrop, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.Select, uiSounds.select, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.ClickButton, uiSounds.clickButton, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.ShowDialog, uiSounds.showDialog, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.CloseDialog, uiSounds.closeDialog, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.ShowHidePanel, uiSounds.showHidePanel, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.Scroll, uiSounds.scroll, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.DisabledScroll, uiSounds.disabledScroll, tr);

        SoundHelper.InitSound(_uiSounds, ESoundUI.PositiveAlert, uiSounds.positiveAlert, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.NegativeAlert, uiSounds.negativeAlert, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.ActivateQuest, uiSounds.activateQuest, tr);
        SoundHelper.InitSound(_uiSounds, ESoundUI.Success, uiSounds.success, tr);

        // Update dereferences TrainSoundObj whenever dt is non-zero, so Load has to run before
        // such an Update.
        TrainSoundObj = new TrainSound();
        TrainSoundObj.AddTrainMovementSoundList(uiSounds.trainOnWorldMapList, tr);
    }

    public void Init()
    {
        SpecialModifiersSoundContext soundCtx = SpecialModifiersSound.Context;
        // Only the main menu scene starts a track here; the other scene types change nothing.
        switch (Game.sceneType)
        {
            case ESceneType.MainMenu:
                PlayMusicTrack(soundCtx.mainMenuMusic);
                StopAmbientTrack();
                break;
            case ESceneType.WorldMap:
                break;
            case ESceneType.Station:
                break;
            case ESceneType.Action:
                break;
        }
    }

    public void PauseAll()
    {
        StopMusicTrack();
        StopAmbientTrack();
    }

    public void FiniInScene()
    {
        // Walking from the end keeps indices valid if a sound is taken out of the list during the
        // pass; music and ambient tracks survive the scene change.
        if (_sounds.Count > 0)
        {
            for (int i = _sounds.Count - 1; i >= 0; i--)
            {
                Sound sound = _sounds[i];
                if (sound == null || sound == MusicTrack || sound == AmbientTrack)
                {
                    continue;
                }
                sound.Stop();
                sound.Destroy();
            }
        }
    }

    public void Add(Sound sound)
    {
        _sounds.Add(sound);
    }

    public void Remove(Sound sound, bool waitWhilePlaying)
    {
        if (sound.AudioSource != null)
        {
            Release(sound.AudioSource, waitWhilePlaying);
        }

        _sounds.Remove(sound);
    }

    /// <summary>
    /// Called with the default dt of 0, only the registered sounds are updated; the pool, fades and
    /// train sound advance only on a non-zero dt.
    /// </summary>
    public void Update(float dt = 0)
    {
        for (int i = 0; i < _sounds.Count; i++)
        {
            _sounds[i].Update();
        }

        if (MathHelper.IsNotZero(dt))
        {
            UpdateAudioPool(dt);
            TrainSoundObj.Update(dt);
        }
    }

    public void PlayUISound(ESoundUI sound)
    {
        // Both the user option and the debug flag must be true; Play(ESoundUI) skips these checks.
        if (!Options.UISoundEnable || !SpecialModifiersDebugFlags.Context.testUISounds)
        {
            return;
        }
        Play(sound);
    }


    public void Play(ESoundUI sound)
    {
        SoundHelper.PlaySound(_uiSounds, sound);
    }

    public void Play(Sound sound)
    {
        if (sound == null)
        {
            return;
        }
        sound.Play();
    }

    public void PlayMusicTrack(SoundDesc desc)
    {
        // Stop returns a delay that becomes the new track's start delay, so the next track waits
        // for the old one to wind down.
        var delay = 0.0f;
        if (MusicTrack != null)
        {
            delay = MusicTrack.Stop();
            Debug.Log("MusicTrack stopped, delay " + delay);
        }

        var go = MusicTr.gameObject;
        // If desc.sounds is null, the old track is stopped and MusicTrack keeps referring to it.
        if (desc.sounds != null)
        {
            // GetMusicVolume is passed as a callback rather than a value, so the track can read
            // the current on/off and volume settings.
            MusicTrack = new Sound(desc, go.transform, null, GetMusicVolume);
            MusicTrack.Play(delay);
            Debug.Log("MusicTrack " + desc.sounds[0].name + " played with delay " + delay);
        }
    }

    public void StopMusicTrack()
    {
        if (MusicTrack != null)
        {
            Debug.Log("MusicTrack " + MusicTrack.CurrentClip.name + " stopped");
            MusicTrack.Stop();
        }
    }

    public void PlayAmbientTrack(SoundDesc desc)
    {
        // Same pattern as PlayMusicTrack, using the ambient transform and GetAmbientVolume.
        var delay = 0.0f;
        if (AmbientTrack != null)
        {
            delay = AmbientTrack.Stop();
        }
        GameObject go = AmbientTr.gameObject;
        if (desc.sounds != null)
        {
            AmbientTrack = new Sound(desc, go.transform, null, GetAmbientVolume);
            AmbientTrack.Play(delay);
        }
    }

    public void StopAmbientTrack()
    {
        if (AmbientTrack != null)
        {
            AmbientTrack.Stop();
        }
    }

    public float GetMusicVolume()
    {
        // A disabled channel reports 0 rather than its stored volume, so muting keeps the slider
        // value.
        return MusicOn ? MusicVolume : 0f;
    }

    public float GetAmbientVolume()
    {
        return AmbientOn ? AmbientVolume : 0f;
    }

    private AudioSource CreatAudioSource()
    {
        // With 2 free and 3 in-use sources, the new object is named "Sound_5".
        var index = _pool.Count + _inUsePool.Count;
        var go = new GameObject("Sound_" + index);
        var audio = go.AddComponent<AudioSource>();
        // Doppler is off, rolloff is linear and play-on-awake is off; the source starts disabled,
        // and PushToPool disables it again on return.
        audio.dopplerLevel = 0;
        audio.rolloffMode = AudioRolloffMode.Linear;
        audio.playOnAwake = false;
        audio.enabled = false;
        go.transform.parent = AudioSourcePoolTr;

        return audio;
    }

    public AudioSource GetAudioSource()
    {
        // Creates a source only when the stack is empty; otherwise the last one returned is
        // reused.
        AudioSource source = _pool.Count == 0 ? CreatAudioSource() : _pool.Pop();

        _inUsePool.Add(source);

        return source;
    }

    public void FadeIn(Sound sound, float targetVolume, float fadeInTime)
    {
        if(sound == null || sound.AudioSource == null)
        {
            return;
        }
        // Fade times of 0.1 s or less give speed 0, which FadeInSound treats as an instant jump to
        // the target. Example: target 0.8 over 2 s gives 0.4 per second, so after 0.5 s the volume
        // is 0.2.
        var fadingSpeed = fadeInTime > 0.1f ? targetVolume / fadeInTime : 0f;
        var snd = new FadeInSound(sound, fadingSpeed, targetVolume);
        _fadeInPool.Add(snd);
    }

    public void FadeOut(AudioSource audio, float fadeOutTime)
    {
        if(audio == null)
        {
            return;
        }
        // Speed is the current volume over the time. Volume 1 over 0.5 s gives 2 per second, so a
        // 0.2 s step leaves 0.6. The source leaves the in-use list here and returns to the pool
        // when the fade ends.
        var fadingSpeed = fadeOutTime > 0.1f ? audio.volume / fadeOutTime : 0f;
        var snd = new FadeOutSound(audio, fadingSpeed);
        _fadeOutPool.Add(snd);
        _inUsePool.Remove(audio);
    }

    /// <summary>
    /// With waitWhilePlaying and a playing source, it stays in the in-use list and moves to the
    /// playing list; UpdateAudioPool removes it from both once playback ends.
    /// </summary>
    public void Release(AudioSource audio, bool waitWhilePlaying = false)
    {
        if (waitWhilePlaying)
        {
            if (audio.isPlaying)
            {
                // The source is reparented under the pool root while keeping its world position,
                // so its sound does not jump when its old parent moves or is destroyed.
                Vector3 pos = audio.transform.position;
                audio.transform.parent = AudioSourcePoolTr;
                audio.transform.position = pos;

                _playingPool.Add(audio);
            }
            else
            {
                Remove(audio);
            }
        }
        else
        {
            Remove(audio);
        }
    }

    protected void Remove(AudioSource audio)
    {
        _inUsePool.Remove(audio);
        PushToPool(audio);
    }

    private void UpdateAudioPool(float dTime)
    {
        // Steps longer than 0.2 s are ignored entirely: no fades advance and no finished sources
        // are recycled on that call.
        if (dTime > 0.2f)
        {
            return;
        }
        for (int i = 0; i < _playingPool.Count; i++)
        {
            AudioSource audio = _playingPool[i];
            if (audio != null)
            {
                if (!audio.isPlaying)
                {
                    Remove(audio);
                    // RemoveAt(i--) steps the index back so the element shifted into slot i is not
                    // skipped; the same pattern is used in the loops below.
                    _playingPool.RemoveAt(i--);
                }
            }
            else
            {
                // Entries whose source object has been destroyed are dropped without being pooled.
                _playingPool.RemoveAt(i--);
            }
        }

        for (int i = 0; i < _fadeOutPool.Count; i++)
        {
            FadeOutSound fadeSound = _fadeOutPool[i];
            fadeSound.Update(dTime);
            if (fadeSound.IsFinished)
            {
                // A finished fade-out returns its source straight to the free stack, because
                // FadeOut already removed it from the in-use list.
                PushToPool(fadeSound.AudioSource);
                _fadeOutPool.RemoveAt(i--);
            }
        }

        for (int i = 0; i < _fadeInPool.Count; i++)
        {
            FadeInSound fadeSound = _fadeInPool[i];
            fadeSound.Update(dTime);
            if (fadeSound.IsFinished)
            {
                _fadeInPool.RemoveAt(i--);
                // IsFading is cleared only after the fade completes, matching the true set in the
                // FadeInSound constructor.
                fadeSound.Sound.IsFading = false;
            }
        }
    }

    private void PushToPool(AudioSource audio)
    {
        if (audio == null)
        {
            return;
        }
        // Once the stack holds MaxAudioSourcePoolSize sources, any further returned source is
        // destroyed instead of kept.
        if (_pool.Count >= SpecialModifiersSound.Context.MaxAudioSourcePoolSize)
        {
            UnityEngine.Object.Destroy(audio.gameObject);
            return;
        }

        if (_pool.Contains(audio))
        {
            Debug.LogError(audio.name + " is already in Pool");
        }
        _pool.Push(audio);
        // Pooled sources are reset to disabled, silent, under the pool root and stopped, so a
        // reused source starts from a known state.
        audio.enabled = false;
        audio.volume = 0;
        audio.transform.parent = AudioSourcePoolTr;
        audio.Stop();
    }

    public static void CreateSoundRoot(Transform root)
    {
        // Builds Sounds with Ambient, Music and AudioSourcePool as children; SetParent with false
        // keeps the new objects' local transforms.
        Transform sounds = new GameObject("Sounds").transform;
        sounds.SetParent(root, false);

        AmbientTr = new GameObject("Ambient").transform;
        AmbientTr.SetParent(sounds, false);

        MusicTr = new GameObject("Music").transform;
        MusicTr.SetParent(sounds, false);

        AudioSourcePoolTr = new GameObject("AudioSourcePool").transform;
        AudioSourcePoolTr.SetParent(sounds, false);
    }

    public void DrawDebugInfo(Rect pos)
    {
        // Draws two 200-pixel columns with 20-pixel rows: the playing pool's names and states on
        // the left, then the collection counts.
        float startY = pos.y;
        UIHelper.CurrentWidth = 200;
        UIHelper.DrawLine(ref pos, "Playing pool", false);
        foreach (AudioSource audioSource in _playingPool)
        {
            UIHelper.AlignmentLeft(0);
            pos.y += 20;
            UIHelper.DrawLine(ref pos, audioSource.name + " - " + audioSource.isPlaying, false);
        }

        pos.y = startY;
        pos.x += 200;

        UIHelper.AlignmentLeft(0);
        UIHelper.DrawLine(ref pos, "Sounds: " + _sounds.Count, false);
        pos.y += 20;
        UIHelper.DrawLine(ref pos, "InUsePool: " + _inUsePool.Count, false);
        pos.y += 20;
        UIHelper.DrawLine(ref pos, "Pool: " + _pool.Count, false);
        pos.y += 20;
        UIHelper.DrawLine(ref pos, "PlayingPool: " + _playingPool.Count, false);
        pos.y += 20;
        UIHelper.DrawLine(ref pos, "FadeOutPool: " + _fadeOutPool.Count, false);
    }

    /// <summary>
    /// DestroyImmediate is used so the source objects are removed at once, as needed for edit-mode
    /// tests; the free, in-use and fading-out sources are destroyed.
    /// </summary>
    public void FiniForTests()
    {
        foreach (AudioSource audioSource in _pool)
        {
            if (audioSource != null)
            {
                UnityEngine.Object.DestroyImmediate(audioSource.gameObject);
            }
        }

        foreach (AudioSource audioSource in _inUsePool)
        {
            if (audioSource != null)
            {
                UnityEngine.Object.DestroyImmediate(audioSource.gameObject);
            }
        }

        foreach (FadeOutSound soundData in _fadeOutPool)
        {
            if (soundData.AudioSource)
            {
                UnityEngine.Object.DestroyImmediate(soundData.AudioSource.gameObject);
            }
        }
    }

    /// <summary>
    /// Raises a Sound's source volume from 0 toward a target at a fixed rate per second.
    /// </summary>
    private class FadeInSound
    {
        private readonly float _fadingSpeed;
        private readonly float _targetVolume;

        public FadeInSound(Sound sound, float fadingSpeed, float targetVolume)
        {
            Sound = sound;
            _fadingSpeed = fadingSpeed;
            _targetVolume = targetVolume;
            // The volume starts at 0 and IsFading is set as soon as the fade is created, before
            // the first Update.
            Sound.AudioSource.volume = 0;
            Sound.IsFading = true;
        }

        public Sound Sound { get; set; }
        /// <summary>
        /// Finished once the source is gone or the volume has reached the target.
        /// </summary>
        public bool IsFinished { get { return Sound.AudioSource == null || Sound.AudioSource.volume >= _targetVolume; } }

        public void Update(float dt)
        {
            if(Sound == null || Sound.AudioSource == null)
            {
                return;
            }

            // Zero speed jumps straight to the target; the clamp keeps the volume inside 0 to
            // target so it cannot overshoot.
            var volume = _fadingSpeed > 0 ? Sound.AudioSource.volume + _fadingSpeed * dt : _targetVolume;
            Sound.AudioSource.volume = Mathf.Clamp(volume, 0F, _targetVolume);
        }
    }

    /// <summary>
    /// Lowers an AudioSource's volume to 0 at a fixed rate per second.
    /// </summary>
    private class FadeOutSound
    {
        private readonly float _fadingSpeed;

        public FadeOutSound(AudioSource audio, float fadingSpeed)
        {
            AudioSource = audio;
            _fadingSpeed = fadingSpeed;
        }

        public AudioSource AudioSource { get; private set; }
        public bool IsFinished { get { return AudioSource == null || MathHelper.IsZero(AudioSource.volume); } }

        public void Update(float dt)
        {
            if (AudioSource == null)
            {
                return;
            }

            // Zero speed drops the volume to 0 at once; Clamp01 stops it from going negative.
            var volume = _fadingSpeed > 0 ? AudioSource.volume - _fadingSpeed * dt : 0F;
            AudioSource.volume = Mathf.Clamp01(volume);
        }
    }

    /// <summary>
    /// Plays the world-map train movement sounds in turn on a 0.2 s looping timer while enabled.
    /// </summary>
    public class TrainSound
    {
        private readonly Timer _timer;
        private readonly List<Sound> _trainWorldMapSoundList = new List<Sound>();
        private int _index;

        public TrainSound()
        {
            _timer = new Timer(0.2f, OnTimer);
            _timer.isLoop = true;
        }

        public bool IsEnable
        {
            set
            {
                _timer.Enable = value;
                if (value)
                {
                    // Enabling restarts the sequence at the first sound.
                    _index = 0;
                }
            }
        }

        public void AddTrainMovementSoundList(List<SoundDesc> soundList, Transform rootTr)
        {
            foreach (SoundDesc soundDesc in soundList)
            {
                Sound sound = SoundHelper.CreateSound(soundDesc, rootTr);
                if (sound == null)
                {
                    continue;
                }
                _trainWorldMapSoundList.Add(sound);
            }
        }

        public void Update(float dt)
        {
            if (!_timer.Enable)
            {
                return;
            }
            _timer.Update(dt);
        }

        private void OnTimer()
        {
            // Ticks are skipped while the UI dimmer is active, so the sequence pauses without
            // losing its position.
            if (UIManager.instance.Dimmer.isActiveAndEnabled)
            {
                return;
            }

            if (_trainWorldMapSoundList.Count == 0)
            {
                return;
            }

            // Wraps around: with three sounds, ticks play indices 0, 1, 2, 0 and so on.
            if (_index >= _trainWorldMapSoundList.Count)
            {
                _index = 0;
            }

            // Plays through the global Game.soundManager rather than an owning instance.
            Game.soundManager.Play(_trainWorldMapSoundList[_index]);
            _index++;
        }
    }
}
