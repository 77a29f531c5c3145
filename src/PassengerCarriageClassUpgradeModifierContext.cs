/*
 * One passenger-class level: the carriage class it grants plus upgradeCost.
 */
using System;

[Serializable]
public class PassengerCarriageClassUpgradeModifierContext : BaseCarriageUpgradeModifierContext
{
	public EPassengerCarriageClass carriageClass;
}
