/*
 * One tender level: the coal mass added to the tender's base.
 */
using System;

[Serializable]
public class TenderUpgradeModifierContext : BaseCarriageUpgradeModifierContext
{
	public float tenderSizeBonus;
}
