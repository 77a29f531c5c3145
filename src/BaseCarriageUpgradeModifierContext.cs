using System;

/// <summary>
/// One level row of a carriage upgrade; upgradeCost is the price of buying this level.
/// </summary>
[Serializable]
public class BaseCarriageUpgradeModifierContext
{
	public float upgradeCost;
}
