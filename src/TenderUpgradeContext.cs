/*
 * Serializable per-level modifier table for the tender upgrade.
 */
using System;

[Serializable]
public class TenderUpgradeContext : BaseCarriageUpgradeContext<TenderUpgradeModifierContext>
{
}
