/*
 * Groups the sound settings for a moving carriage: two speed thresholds, per-tier offsets, two
 * animation curves, and SoundDesc entries for movement, steam, collision and wheels. It only
 * stores data; nothing here reads or evaluates these values.
 */
using UnityEngine;

public class CarriageSounds : MonoBehaviour
{
	public AnimationCurve periodModifier;
	public AnimationCurve steamVolumeModifier;

	public float mediumSpeedThrseshold;
	public float fastSpeedThreshold;
	
	public float slowOffsetB;
	public float mediumOffsetB;
	public float fastOffsetB;
	
	public float fastOffsetC;
	public float fastOffsetD;


	public SoundDesc slowMovementA;
	public SoundDesc slowMovementB;

	public SoundDesc mediumMovementA;
	public SoundDesc mediumMovementB;

	public SoundDesc fastMovementA;
	public SoundDesc fastMovementB;

	/// <summary>
	/// Only the fast tier has the extra C and D entries, which pair with the fastOffsetC and
	/// fastOffsetD fields above.
	/// </summary>
	public SoundDesc fastMovementC;
	public SoundDesc fastMovementD;

	public SoundDesc collision;

	public SoundDesc slowMovementSteamA;
	public SoundDesc slowMovementSteamB;

	public SoundDesc mediumMovementSteamA;
	public SoundDesc mediumMovementSteamB;

	public SoundDesc fastMovementSteamA;
	public SoundDesc fastMovementSteamB;

	public SoundDesc fastMovementSteamC;
	public SoundDesc fastMovementSteamD;

	public SoundDesc wheels;
}
