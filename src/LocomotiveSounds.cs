using UnityEngine;

/// <summary>
/// Class of onboard sounds for locomotive. Derived from carriage, has one more audio filler: for start of movement.
/// </summary>
public class LocomotiveSounds : CarriageSounds
{
	/// <summary>
	/// This adds to every CarriageSounds field, since a locomotive is also a carriage.
	/// </summary>
	public SoundDesc startMovement;
}
