/*
 * Exposes its serialized shelter extension context through the base class's GetContext.
 */
using UnityEngine;

public class ShelterExtensionContextHolder :TacticalPointBaseExtensionContextHolder 
{
	public ShelterExtensionContext context;

	public override TacticalPointBaseExtensionContext GetContext ()
	{
		return context;
	}
	#region Distanced
	#endregion
}
