/*
 * Serializable holder of per-level durability modifiers for the durability upgrade.
 */
using System;

[Serializable]
public class CarriageDurabilityUpgradeContext : BaseCarriageUpgradeContext<CarriageDurabilityUpgradeModifierContext>
{
}
