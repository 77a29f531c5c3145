/*
 * Visitor passed to IDamageable.AcceptEffect, with one EffectVisit overload per affected type;
 * unlike the damage and penetration visitors, it also covers TacticalPoint.
 */
using UnityEngine;

/// <summary>
/// Отправитель эффекта.
/// </summary>
public interface IEffectVisitor
{
	void EffectVisit(Character	character);
	void EffectVisit(Transport	transport);
	void EffectVisit(Wall		wall);
	void EffectVisit(Floor		floor);
	void EffectVisit(TacticalPoint tacticalPoint);
	void EffectVisit(Wheel wheel);
	void EffectVisit(Boiler boiler);
	void EffectVisit(Ground ground);
	void EffectVisit(EconomyItem item);
	void EffectVisit(Chest chest);
}
