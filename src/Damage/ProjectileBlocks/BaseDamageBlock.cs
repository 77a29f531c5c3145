/*
 * Shared visitor that works out and applies projectile damage to each kind of damageable. The
 * nested Factory picks an area or single-target subclass from the effect type. Init copies every
 * value from the effect context, and ApplyModifiers later overwrites Damage, crit chance and
 * penetration. Most Visit overloads multiply dispersion, crit multiplier, a live or non-live
 * coefficient and a distance coefficient, pass the result to the target, and finish with
 * OnVisitComplete. All random rolls go through GameRandom.
 */
using System;
using UnityEngine;

namespace Damage.ProjectileBlocks
{
	public abstract class BaseDamageBlock : IDamageableVisitor, IDamageableBlock
	{
		public static class Factory
		{
			public static IDamageableBlock CreateDamageBlock(EffectContext context)
			{
				// The four area-type effects get AreaDamageBlock. The local effects and every
				// other type get DamageBlock.
				switch (context.effectType)
				{
				case EEffectType.AreaEffect:
				case EEffectType.AreaFireEffect:
				case EEffectType.FragEffect:
				case EEffectType.StunEffect:
					return new AreaDamageBlock().Init(context);
				case EEffectType.LocalEffect:
				case EEffectType.LocalFireEffect:
					return new DamageBlock().Init(context);
				default:
					return new DamageBlock().Init(context);
				}
			}
		}

		/// <summary>
		/// Set by the subclass's ApplyDamage and used as the centre for the distance coefficients.
		/// </summary>
		protected Vector3 lastPosition;

		public ExpReceiver DamageProvider
		{
			get;
			private set;
		}

		public float Damage
		{
			get;
			set;
		}

		public float DamageNonliveCoeff
		{
			get;
			protected set;
		}

		public float DamageLiveCoeff
		{
			get;
			protected set;
		}

		protected float BasePenetration
		{
			get;
			set;
		}

		public float Penetration
		{
			get
			{
				// Each read rolls again, so two reads can differ. The result is always clamped to
				// 0..1.
				return Mathf.Clamp01(BasePenetration + BasePenetration * GameRandom.random.Range(-1, 1) * PenetrationDeviation);
			}
		}

		public float PenetrationDeviation
		{
			get;
			protected set;
		}

		public float ProjectileCriticalDamageChance
		{
			get;
			protected set;
		}

		public float CriticalDamageMult
		{
			get;
			protected set;
		}

		public float DamageDispersion
		{
			get;
			protected set;
		}

		public float WeaponCriticalDamageChance
		{
			get;
			protected set;
		}

		public float Radius
		{
			get;
			protected set;
		}

		public float DamagePerDistCoefficient
		{
			get;
			protected set;
		}

		public bool AllowToDestroy
		{
			get;
			protected set;
		}

		public float BaseDamage
		{
			get;
			protected set;
		}

		public float DmgAfterAbsorbtion
		{
			get;
			protected set;
		}

		public bool DamageComplete
		{
			get;
			protected set;
		}

		public IDamageableBlock Init(EffectContext context)
		{
			// Destruction is allowed from the start; only OnVisitComplete touches the flag
			// afterwards.
			AllowToDestroy = true;
			// Both values start equal. ApplyModifiers later replaces only Damage, so BaseDamage
			// keeps the context value.
			BaseDamage = (Damage = context.damageBlockContext.damage);
			DamagePerDistCoefficient = context.effectDisctanceCoefficient;
			Radius = context.effectRadius;
			PenetrationDeviation = context.damageBlockContext.penetrationDeviation;
			ProjectileCriticalDamageChance = context.damageBlockContext.criticalDamageChance;
			WeaponCriticalDamageChance = context.damageBlockContext.weaponCriticalDamageChance;
			DamageNonliveCoeff = context.damageBlockContext.objectDamageCoeff;
			DamageLiveCoeff = context.damageBlockContext.characterDamageCoeff;
			BasePenetration = context.damageBlockContext.penetration;
			CriticalDamageMult = context.damageBlockContext.criticalDamageMult;
			DamageDispersion = context.damageBlockContext.damageDispersion;
			return this;
		}

		public void ApplyModifiers(ProjectileInitContext modifiersContext)
		{
			Damage = modifiersContext.Damage;
			ProjectileCriticalDamageChance = modifiersContext.CriticalDamageChance;
			BasePenetration = modifiersContext.Penetration;
		}

		public abstract void ApplyDamage(Vector3 position, IDamageable[] damageables);

		/// <summary>
		/// A roll above Evasion lands the hit; otherwise the character plays its evade. The hit
		/// position is sent as a zero vector.
		/// </summary>
		public virtual void Visit(Character character)
		{
			float evasion = character.Evasion;
			if (TestEvastion(evasion))
			{
				bool criticalDamage = IsCriticalDamage();
				float damage = DamageWithDispersion(Damage) * ((!criticalDamage) ? 1f : CriticalDamageMult) * DamageLiveCoeff * ProjectileHelper.GetDamageCoefficient(character, Radius, lastPosition, DamagePerDistCoefficient);
				character.AcceptDamage(damage, criticalDamage, default(Vector3), DamageProvider);
			}
			else
			{
				character.Evade();
			}
			OnVisitComplete();
		}

		/// <summary>
		/// Transports get no evasion roll but use the live coefficient, like characters.
		/// </summary>
		public virtual void Visit(Transport transport)
		{
			bool criticalDamage = IsCriticalDamage();
			float damage = DamageWithDispersion(Damage) * ((!criticalDamage) ? 1f : CriticalDamageMult) * DamageLiveCoeff * ProjectileHelper.GetDamageCoefficient(transport, Radius, lastPosition, DamagePerDistCoefficient);
			transport.AcceptDamage(damage, criticalDamage, default(Vector3), DamageProvider);
			OnVisitComplete();
		}

		public abstract void Visit(Wall wall);

		public abstract void Visit(Floor wall);

		/// <summary>
		/// Wheels and boilers use the non-live coefficient.
		/// </summary>
		public virtual void Visit(Wheel wheel)
		{
			bool criticalDamage = IsCriticalDamage();
			float damage = DamageWithDispersion(Damage) * ((!criticalDamage) ? 1f : CriticalDamageMult) * DamageNonliveCoeff * ProjectileHelper.GetDamageCoefficient(wheel, Radius, lastPosition, DamagePerDistCoefficient);
			wheel.AcceptDamage(damage, criticalDamage, default(Vector3), DamageProvider);
			OnVisitComplete();
		}

		public virtual void Visit(Boiler boiler)
		{
			bool criticalDamage = IsCriticalDamage();
			float damage = DamageWithDispersion(Damage) * ((!criticalDamage) ? 1f : CriticalDamageMult) * DamageNonliveCoeff * ProjectileHelper.GetDamageCoefficient(boiler, Radius, lastPosition, DamagePerDistCoefficient);
			boiler.AcceptDamage(damage, criticalDamage, default(Vector3), DamageProvider);
			OnVisitComplete();
		}

		/// <summary>
		/// Ground takes no damage and only signals that the visit is complete.
		/// </summary>
		public virtual void Visit(Ground ground)
		{
			OnVisitComplete();
		}

		/// <summary>
		/// Items and chests take raw Damage, with no dispersion, crit or distance scaling.
		/// </summary>
		public virtual void Visit(EconomyItem item)
		{
			item.AcceptDamage(Damage, false, default(Vector3), DamageProvider);
			OnVisitComplete();
		}

		public virtual void Visit(Chest chest)
		{
			chest.AcceptDamage(Damage, false, default(Vector3), DamageProvider);
			OnVisitComplete();
		}

		/// <summary>
		/// Subclasses override this to add their own completion rule.
		/// </summary>
		protected virtual void OnVisitComplete()
		{
			AllowToDestroy = true;
		}

		protected bool IsCriticalDamage()
		{
			// The two chances add up: 0.1 and 0.05 give a crit whenever the roll is below 0.15.
			return GameRandom.random.Value < ProjectileCriticalDamageChance + WeaponCriticalDamageChance;
		}

		protected bool TestEvastion(float evasionValue)
		{
			return GameRandom.random.Value > evasionValue;
		}

		protected float DamageWithDispersion(float damage)
		{
			// Scales damage by a random fraction of DamageDispersion. For example, 100 with
			// dispersion 0.1 and a roll of 0.5 gives 105.
			return damage + damage * GameRandom.random.Range(-1f, 1f) * DamageDispersion;
		}

		public void SetDamageDealer(ExpReceiver receiver)
		{
			DamageProvider = receiver;
		}
	}
}
