using System;

/// <summary>
/// Per-carriage configuration holding the armor modifier rows.
/// </summary>
[Serializable]
public class CarriageArmorUpgradeContext : BaseCarriageUpgradeContext<CarriageArmorUpgradeModifierContext>
{
}
