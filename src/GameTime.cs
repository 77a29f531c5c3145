using UnityEngine;

/// <summary>
/// Simple global interface to access game time.
/// </summary>
public static class GameTime {
	/// <summary>
	/// Game time instance.
	/// </summary>
	public static BaseTime time = new Unity3dTime();
}
