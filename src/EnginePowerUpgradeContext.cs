/*
 * Serializable per-level modifier table for the engine power upgrade.
 */
using System;

[Serializable]
public class EnginePowerUpgradeContext : BaseCarriageUpgradeContext<EnginePowerUpgradeModifierContext>
{
}
