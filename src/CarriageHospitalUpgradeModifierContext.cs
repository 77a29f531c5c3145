/*
 * One hospital level: the heal amount added to the zone's base heal.
 */
using System;

[Serializable]
public class CarriageHospitalUpgradeModifierContext : BaseCarriageUpgradeModifierContext
{
	public float healAmountBonus;
}
