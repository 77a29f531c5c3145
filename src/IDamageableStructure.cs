using UnityEngine;

/// <summary>
/// Разрушаемый объект.
/// </summary>
public interface IDamageableStructure : IPositionProvider
{
	/// <summary>
	/// Hp runs down from BaseHp; Armor is kept separately.
	/// </summary>
	float Hp			{ get; }
	float BaseHp        { get; }
	float Armor			{ get; }

	/// <summary>
	/// Takes damage from hit.
	/// </summary>
	/// <param name="damage">Damage.</param>
	/// <param name="isCritical">Is critical.</param>
	/// <param name="contactPoint">Contact point.</param>
	void AcceptDamage		(float damage, bool isCritical, Vector3 contactPoint = default(Vector3), ExpReceiver expReceiver = null);

	/// <summary>
	/// Evades the incoming damage.
	/// </summary>
	void Evade				();

	/// <summary>
	/// Spawns the fire.
	/// </summary>
	/// <returns>The fire.</returns>
	/// <param name="position">Position.</param>
	/// <param name="fireType">Fire type.</param>
	Fire	SpawnFire		(Vector3 position, FireType fireType);

	/// <summary>
	/// The wall that belongs to this structure.
	/// </summary>
	Wall Wall { get; }
}
