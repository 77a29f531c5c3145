using UnityEngine;

/// <summary>
/// Plays environment sounds for this level.
/// </summary>
public class LevelEnvironmentSound : MonoBehaviour
{
	public SoundDesc sound;

	protected void Start()
	{
		// A null descriptor leaves the level without ambient sound, without any error.
		if (sound != null)
		{
			Game.soundManager.PlayAmbientTrack(sound);
		}
	}
}
