/*
 * One smuggle level: its contrabandDetection value plus the inherited upgradeCost.
 */
using System;

[Serializable]
public class CarriageSmuggleUpgradeModifierContext : BaseCarriageUpgradeModifierContext
{
	public float contrabandDetection;
}
