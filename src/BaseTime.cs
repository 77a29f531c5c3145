/// <summary>
/// Base class for time.
/// </summary>
public abstract class BaseTime {
	/// <summary>
	/// Time in seconds since the game started.
	/// </summary>
	public abstract float Time { get; set; }

	/// <summary>
	/// Realtime since the game started.
	/// This is not affected by <c>Time.timeScale</c>
	/// </summary>
	public abstract float RealtimeSinceStartup { get; set; }

	/// <summary>
	/// Time in seconds between last update.
	/// </summary>
	public abstract float DeltaTime { get; set; }
}
