/*
 * Serializable per-level modifier table for the engine booster upgrade.
 */
using System;

[Serializable]
public class EngineBoosterUpgradeContext : BaseCarriageUpgradeContext<EngineBoosterUpgradeModifierContext>
{
}
