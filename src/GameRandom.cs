/// <summary>
/// Simple global interface to all random number generators.
/// </summary>
public static class GameRandom {
	/// <summary>
	/// Random number generator instance.
	/// </summary>
	public static BaseRandom random = new Unity3dRandom();
}
