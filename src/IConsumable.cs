/*
 * Tradeable, stackable consumable that also grants character boosts, with a type, a TTL and an
 * Update call taking elapsed time, until IsCompleted.
 */
using UnityEngine;

/// <summary>
/// Потребляемый предмет.
/// </summary>
public interface IConsumable : ICharacterProperteable, ITradeable, IItemable, IStackable
{
	EConsumableType PotionType	{ get; }
	bool IsCompleted			{ get; }
	void Update(float dt);
	float TTL					{ get; }
}
