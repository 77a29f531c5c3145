/*
 * Serializable per-level modifier table for the hospital med kit upgrade.
 */
using System;

[Serializable]
public class CarriageHospitalMedKitUpgradeContext : BaseCarriageUpgradeContext<CarriageHospitalMedKitUpgradeModifierContext>
{
}
