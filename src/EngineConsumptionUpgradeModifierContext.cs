/*
 * One consumption level: its consumptionReduction value plus the inherited upgradeCost.
 */
using System;

[Serializable]
public class EngineConsumptionUpgradeModifierContext : BaseCarriageUpgradeModifierContext
{
	public float consumptionReduction;
}
