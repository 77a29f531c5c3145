/*
 * Serializable sound settings: level music, environment sound, an audio source pool size, and menu
 * and credits music. A holder type wraps them for BaseSpecialModifiersContextHolder.
 */
using System;
using UnityEngine;

[Serializable]
public class SpecialModifiersSoundContext : BaseSpecialModifiersContext
{
    public LevelMusic       levelMusic;
    public LevelEnvironmentSound levelSound;

    [Range(5,128)]
    public int              MaxAudioSourcePoolSize = 32;
    [Obsolete]
    public float            soundTrackDelay;

    [Header("Music")]
    public SoundDesc mainMenuMusic;
    public SoundDesc creditsMusic;
}

[Serializable]
public class SpecialModifiersSoundHolder : BaseSpecialModifiersContextHolder<SpecialModifiersSoundContext>
{
}
