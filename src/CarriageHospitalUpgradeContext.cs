/*
 * Serializable per-level modifier table for the hospital heal upgrade.
 */
using System;

[Serializable]
public class CarriageHospitalUpgradeContext : BaseCarriageUpgradeContext<CarriageHospitalUpgradeModifierContext>
{
}
