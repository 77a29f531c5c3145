/*
 * Exposes its serialized turret extension context through the base class's GetContext.
 */
using UnityEngine;

public class TurretExtensionContextHolder : TacticalPointBaseExtensionContextHolder 
{
	public TurretExtensionContext context;
	public override TacticalPointBaseExtensionContext GetContext ()
	{
		return context;
	}
	#region Distanced
	#endregion
}
