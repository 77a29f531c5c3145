using UnityEngine;

/// <summary>
/// Whistle sounds of a locomotive.
/// </summary>
public class EngineSounds : MonoBehaviour
{
	/// <summary>
	/// Each field may hold several clips, picked according to its playMode.
	/// </summary>
	public SoundDesc shortWhistle;
	public SoundDesc longWhistle;
}
