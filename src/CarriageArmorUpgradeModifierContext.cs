using System;

[Serializable]
public class CarriageArmorUpgradeModifierContext : BaseCarriageUpgradeModifierContext
{
	/// <summary>
	/// Armor added to the carriage's base armor at this level.
	/// </summary>
	public float armorBonus;
	/// <summary>
	/// Mass added to the carriage at this level.
	/// </summary>
	public float massPenalty;
	/// <summary>
	/// How far a locomotive's collision front moves forward at this level.
	/// </summary>
	public float locomotiveCollisionOffset;
}
