using UnityEngine;

/// <summary>
/// Holds the hospital extension data of a tactical point prefab, like the other extension holders.
/// </summary>
public class HospitalExtensionContextHolder : TacticalPointBaseExtensionContextHolder
{
	public HospitalExtensionContext context;

	public override TacticalPointBaseExtensionContext GetContext()
	{
		return context;
	}
}
