/*
 * Serializable per-level modifier table for the engine consumption upgrade.
 */
using System;

[Serializable]
public class EngineConsumptionUpgradeContext : BaseCarriageUpgradeContext<EngineConsumptionUpgradeModifierContext>
{
}
