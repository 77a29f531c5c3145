/*
 * Exposes its serialized shooting point extension context through the base class's GetContext
 * override.
 */
using UnityEngine;

public class ShootingPointExtensionContextHolder : TacticalPointBaseExtensionContextHolder 
{
	public ShootingPointExtensionContext context;

	public override TacticalPointBaseExtensionContext GetContext ()
	{
		return context;
	}
	#region Distanced
	#endregion


}
