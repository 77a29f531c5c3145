/*
 * Serializable per-level modifier table for the fire protection upgrade.
 */
using System;

[Serializable]
public class CarriageFireProtectionUpgradeContext : BaseCarriageUpgradeContext<CarriageFireProtectionModifierContext>
{
}
