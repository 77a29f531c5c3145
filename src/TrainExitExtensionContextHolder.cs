/*
 * Exposes its serialized train exit extension context through the base class's GetContext
 * override.
 */
using UnityEngine;

#region Distanced
#endregion


public class TrainExitExtensionContextHolder : TacticalPointBaseExtensionContextHolder {

	public TrainExitExtensionContext context;

	public override TacticalPointBaseExtensionContext GetContext ()
	{
		return context;
	}

}
