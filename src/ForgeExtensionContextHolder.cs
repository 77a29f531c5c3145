using UnityEngine;

/// <summary>
/// Holds the forge extension data of a tactical point prefab, like the other extension holders.
/// </summary>
public class ForgeExtensionContextHolder : TacticalPointBaseExtensionContextHolder
{
	public ForgeExtensionContext context;

	public override TacticalPointBaseExtensionContext GetContext()
	{
		return context;
	}
}
