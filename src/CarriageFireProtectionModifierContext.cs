/*
 * One fire-protection level: its flammability and fire spawn chance values.
 */
using System;

[Serializable]
public class CarriageFireProtectionModifierContext : BaseCarriageUpgradeModifierContext
{
	public float flammability;
	public float spawnChance;
}
