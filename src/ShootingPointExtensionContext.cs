/*
 * Serializable context with no settings for a shooting tactical point; it creates the shooting
 * point logic and view.
 */
using System;

[Serializable]
public class ShootingPointExtensionContext : TacticalPointBaseExtensionContext
{
	public override TacticalPointBaseLogicExtension LoadExtension ()
	{
		return new ShootingPointExtensionLogic (this);
	}

	public override TacticalPointBaseViewExtension LoadView ()
	{
		return new ShootingPointExtensionView (this);
	}
}
