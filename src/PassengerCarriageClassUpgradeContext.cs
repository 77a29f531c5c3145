/*
 * Serializable per-level modifier table for the passenger class upgrade.
 */
using System;

[Serializable]
public class PassengerCarriageClassUpgradeContext : BaseCarriageUpgradeContext<PassengerCarriageClassUpgradeModifierContext>
{
}
