/*
 * Serializable settings for a hospital tactical point; builds its logic and view and supplies the
 * medkit recharge rate per unit of update time.
 */
using System;
using UnityEngine;

[Serializable]
public class HospitalExtensionContext : TacticalPointBaseExtensionContext
{
	public override TacticalPointBaseLogicExtension LoadExtension ()
	{
		return new HospitalExtensionLogic (this);
	}

	public override TacticalPointBaseViewExtension LoadView ()
	{
		return new HospitalExtensionView (this);
	}

	public float medkitChargeSpeed = 1f;
}
