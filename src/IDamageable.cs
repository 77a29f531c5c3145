using UnityEngine;

/// <summary>
/// Получатель урона: сундук, вагон, персонаж.
/// </summary>
public interface IDamageable : IPositionProvider
{
	/// <summary>
	/// Hp is the current health and BaseHp the maximum it is measured against.
	/// </summary>
	float Hp		{ get; }
	float BaseHp	{ get; }

	/// <summary>
	/// Считает, можно ли пробить (в случае пользовательских моделей ).
	/// </summary>
	/// <param name="projectile">Projectile.</param>
	void CheckPenetration	(IPenetrableVisitor projectile);
	
	/// <summary>
	/// Реагирует на удар снаряда (просчитывает хп и прочее).
	/// </summary>
	/// <param name="projectile">Projectile.</param>
	void AcceptProjectile	(IDamageableVisitor projectile);
	
	/// <summary>
	/// Реагирует на эффект (горение и прочее).
	/// </summary>
	/// <param name="effect">Effect.</param>
	void AcceptEffect		(IEffectVisitor effect);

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
	/// The owning object, typed as object because owners differ in type.
	/// </summary>
	object Parent { get; }
}
