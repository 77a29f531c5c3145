/*
 * One durability-upgrade level: its durability value plus the inherited upgradeCost.
 */
using System;

[Serializable]
public class CarriageDurabilityUpgradeModifierContext : BaseCarriageUpgradeModifierContext
{
	public float durability;
}
