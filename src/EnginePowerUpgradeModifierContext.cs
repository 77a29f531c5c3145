/*
 * One power level: the power added to the engine's base maximum.
 */
using System;

[Serializable]
public class EnginePowerUpgradeModifierContext : BaseCarriageUpgradeModifierContext
{
	public float powerBonus;
}
