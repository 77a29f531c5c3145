/*
 * A serializable description of how a group of clips is played: the clip list and order mode,
 * looping, delay and fade times, a volume curve, and optional random ranges for pitch and volume.
 */
using UnityEngine;

[System.Serializable]
public class SoundDesc
{
	public enum PlayMode { RandomOne, All, RandomAll }

	public AudioClip[] sounds;
	public AnimationCurve volumeModifier;
	public bool looped;
	public PlayMode playMode;

	[Range(0.0f, 10.0f)]
	public float delayTime;
	[Range(0.0f, 10.0f)]
	public float fadeInTime;
	[Range(0.0f, 10.0f)]
	public float fadeOutTime;

	public bool randomVolume;
	public bool randomPitch;
	[Range(0.01f, 3.0f)]
	public float minPitch;
	[Range(0.01f, 3.0f)]
	public float maxPitch;
	[Range(0.0f, 1.0f)]
	public float minVolume = 1;
	[Range(0.0f, 1.0f)]
	public float maxVolume = 1;


	public SoundDesc()
	{

	}

	public SoundDesc(SoundDesc old)
	{
		// AnimationCurve is a class, so this assignment makes both descriptions share one curve
		// object; only the clip array is copied into a new array.
		volumeModifier = old.volumeModifier;
		looped = old.looped;
		playMode = old.playMode;
		randomVolume = old.randomVolume;
		minVolume = old.minVolume;
		maxVolume = old.maxVolume;
		randomPitch = old.randomPitch;
		minPitch = old.minPitch;
		maxPitch = old.maxPitch;
		delayTime = old.delayTime;
		fadeInTime = old.fadeInTime;
		fadeOutTime = old.fadeOutTime;

		// A null clip list becomes an empty array, so a copy always has a non-null sounds array.
		if(old.sounds != null)
		{
			sounds = new AudioClip[old.sounds.Length];
			for(int i = 0, count = old.sounds.Length; i < count; i++)
			{
				sounds[i] = old.sounds[i];
			}
		}
		else
		{
			sounds = new AudioClip[0];
		}
	}
}
