using UnityEngine;

/// <summary>
/// Holds the boost point extension data of a tactical point prefab, like the other extension holders.
/// </summary>
public class BoostPointExtensionContextHolder : TacticalPointBaseExtensionContextHolder
{
	public BoostPointExtensionContext context;

	public override TacticalPointBaseExtensionContext GetContext()
	{
		return context;
	}
}
