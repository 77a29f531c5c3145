/*
 * Serializable settings for a forge tactical point; builds its logic and view and supplies the
 * medkit recharge rate per unit of update time.
 */
using System;
using UnityEngine;

[Serializable]
public class ForgeExtensionContext : TacticalPointBaseExtensionContext
{
	public override TacticalPointBaseLogicExtension LoadExtension ()
	{
		return new ForgeExtensionLogic (this);
	}

	public override TacticalPointBaseViewExtension LoadView ()
	{
		return new ForgeExtensionView (this);
	}

	public float medkitChargeSpeed = 1f;
}
