/*
 * Serializable turret extension settings: TurretContext prefers the holder's context and falls
 * back to the hidden inline one, and the load methods build turret logic and view.
 */
using UnityEngine;

[System.Serializable]
public class TurretExtensionContext : TacticalPointBaseExtensionContext
{
	public TurretContextHolder turretContextHolder;

	[HideInInspector]
	public TurretContext turretContext;

	public TurretContext TurretContext
	{
		get
		{
			return turretContextHolder != null ? turretContextHolder.Context : turretContext;
		}
	}

	public override TacticalPointBaseLogicExtension LoadExtension()
	{
		return new TurretExtensionLogic(this);
	}

	public override TacticalPointBaseViewExtension LoadView()
	{
		return new TurretExtensionView(this);
	}
}
