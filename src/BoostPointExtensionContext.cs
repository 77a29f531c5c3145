/*
 * Serializable settings for a boost tactical point; LoadExtension and LoadView build its logic and
 * view, and the logic copies range and the five stat values when it is constructed.
 */
using System;
using UnityEngine;

[Serializable]
public class BoostPointExtensionContext : TacticalPointBaseExtensionContext
{
	public override TacticalPointBaseLogicExtension LoadExtension ()
	{
		return new BoostPointExtensionLogic (this);
	}

	public override TacticalPointBaseViewExtension LoadView ()
	{
		return new BoostPointExtensionView (this);
	}

	public float range = 10f;

	public float attackRange = 1f;

	public float damage = 1f;

	public float movementSpeed = 1f;

	public float reloadSpeed = 1f;

	public float shootingSpeed = 1f;
}
