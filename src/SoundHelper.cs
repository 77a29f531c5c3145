/*
 * Extension methods that treat a Sound array as a table indexed by an enum value. InitSound fills
 * a slot from a SoundDesc. PlaySound and StopSound look up a slot and act on it only if it is
 * filled. Destroy releases every filled slot. The slot index is the enum member's position in
 * Enum.GetValues, so the array must be at least as long as the enum's member count.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public static class SoundHelper
{
    private static int EnumToInt<T>(T enumItem)
    {
        var type = typeof (T);
        if (!type.IsEnum)
        {
            throw new InvalidOperationException("Object is not an Enum.");
        }

        var values = Enum.GetValues(type);
        // Enum.GetValues returns the members sorted by value, so the result is a position rather
        // than the numeric value: for members A=0 and B=5, B maps to slot 1. A value that is not a
        // declared member gives -1.
        var id     = Array.IndexOf(values, enumItem);

        return id;
    }

    public static void InitSound<T>(this Sound[] sounds, T soundType, SoundDesc desc, Transform transform, Sound.VolumeKeyProvider provider = null )
    {
        if (desc == null)
        {
            return;
        }

        // A desc with no clips logs a warning and leaves the slot null; PlaySound and StopSound
        // then skip that slot.
        if (desc.sounds == null  ||  0 >= desc.sounds.Length)
        {
            Debug.LogWarning("There are no sounds for " + soundType);
            return;
        }

        var index = EnumToInt(soundType);

        sounds[index] = new Sound(desc, transform, provider);
    }

    public static Sound CreateSound(SoundDesc desc, Transform transform)
    {
        // Returns null instead of a Sound when there is nothing to play.
        if (desc == null || desc.sounds == null  ||  0 >= desc.sounds.Length)
        {
            return null;
        }

        return new Sound(desc, transform);
    }

    public static void PlaySound<T>(this Sound[] sounds, T soundType) where T: struct
    {
        var index = EnumToInt(soundType);
        var sound = sounds[index];
        if (null != sound)
        {
            // The debugSounds switch in the shared modifiers context adds a console line for each
            // played sound.
            if (SpecialModifiers.Context.debugSounds)
            {
                Debug.Log("<color=green>Play</color> " + soundType);
            }

            sound.Play();
        }
    }

    public static void StopSound<T>(this Sound[] sounds, T soundType) where T: struct
    {
        var index = EnumToInt(soundType);
        var sound = sounds[index];
        if (null != sound)
        {
            if (SpecialModifiers.Context.debugSounds)
            {
                Debug.Log("<color=yellow>Stop</color> " + soundType);
            }

            sound.Stop();
        }
    }

    /// <summary>
    /// Null slots, whether never initialized or skipped by InitSound, are passed over.
    /// </summary>
    public static void Destroy(this Sound[] sounds)
    {
        for (var i = 0; i < sounds.Length; i++)
        {
            var sound = sounds[i];
            if (sound != null)
            {
                sound.Destroy();
            }
        }
    }
}
