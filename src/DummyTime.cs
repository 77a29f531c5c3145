using UnityEngine;

/// <summary>
/// Fixed time source whose values change only when set; all three start at zero.
/// </summary>
public class DummyTime : BaseTime {
	#region Constructors
	
	/// <summary>
	/// Initializes a new instance of the <see cref="DummyTime"/> class.
	/// </summary>
	public DummyTime() {
	}
	
	#endregion
	
	#region Properties
	
	public override float DeltaTime { get; set; }

	public override float Time { get; set; }

	public override float RealtimeSinceStartup { get; set; }

	#endregion
}
