/*
 * One med kit level: the medkitBonus that the preview adds to the base kit amount.
 */
using System;

[Serializable]
public class CarriageHospitalMedKitUpgradeModifierContext : BaseCarriageUpgradeModifierContext
{
	public float medkitBonus;
}
