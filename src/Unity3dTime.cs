/*
 * Exposes Unity's live time values: each getter reads UnityEngine.Time and each setter throws
 * NotImplementedException, so code that assigns times needs a settable BaseTime such as DummyTime.
 */
using System;
using UnityEngine;

public class Unity3dTime : BaseTime {
	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="Unity3dTime"/> class.
	/// </summary>
	public Unity3dTime() {
	}
	
	#endregion
	
	#region Properties

	public override float DeltaTime {
		get { return UnityEngine.Time.deltaTime; }
		set { throw new NotImplementedException(); }
	}

	public override float Time {
		get { return UnityEngine.Time.time; }
		set { throw new NotImplementedException(); }
	}

	public override float RealtimeSinceStartup {
		get { return UnityEngine.Time.realtimeSinceStartup; }
		set { throw new NotImplementedException(); }
	}

	#endregion
}
