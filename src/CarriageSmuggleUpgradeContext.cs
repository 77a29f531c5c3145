/*
 * Serializable per-level modifier table for the smuggle upgrade.
 */
using System;

[Serializable]
public class CarriageSmuggleUpgradeContext : BaseCarriageUpgradeContext<CarriageSmuggleUpgradeModifierContext>
{
}
