/*
 * Turret modifiers copied field by field: the URI plus the inherited magazine size and bullet
 * count.
 */
using System;

[Serializable]
public class TurretModifiersContext : WeaponModifierContext
{
	[NonLocalizable]
	public string URI;

	public TurretModifiersContext() { }

	public TurretModifiersContext(TurretModifiersContext reference)
	{
		URI = reference.URI;
		magazineSize = reference.magazineSize;
		totalBullets = reference.totalBullets;
	}
}
