using UnityEngine;

/// <summary>
/// Plays level music.
/// </summary>
public class LevelMusic : MonoBehaviour
{
	public SoundDesc music;

	protected void Start()
	{
		// A null descriptor leaves the level silent, without any error.
		if (music != null)
		{
			Game.soundManager.PlayMusicTrack(music);
		}
	}
}
