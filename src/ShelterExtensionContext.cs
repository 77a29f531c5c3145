/*
 * Serializable context for a shelter tactical point with no settings; it only builds the shelter
 * logic and view.
 */
using System;

[Serializable]
public class ShelterExtensionContext : TacticalPointBaseExtensionContext
{
	public override TacticalPointBaseLogicExtension LoadExtension ()
	{
		return new ShelterExtensionLogic (this);
	}

	public override TacticalPointBaseViewExtension LoadView ()
	{
		return new ShelterExtensionView (this);
	}
}
