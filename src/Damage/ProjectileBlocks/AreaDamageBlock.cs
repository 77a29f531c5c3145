/*
 * Deals area damage to a set of damageables that a projectile has hit, and tracks how many of them
 * have been processed. ApplyDamage stores the array and the impact position, then calls
 * AcceptProjectile on each entry, which routes back into one of the Visit overloads here. Each
 * overload adds one to the visited counter before the damage step, and OnVisitComplete marks the
 * block complete once the counter equals the array length. Walls and floors share their damage
 * evenly with the other hit parts that have the same Parent.
 */
using UnityEngine;

namespace Damage.ProjectileBlocks
{
	public class AreaDamageBlock : BaseDamageBlock
	{
		private IDamageable[] _damageables;

		private int _damageableCount;

		private int _damageVisitedCount;



		public AreaDamageBlock()
		{
		}

		public override void ApplyDamage(Vector3 position, IDamageable[] damageables)
		{
			// The count is taken before the null check, so a null array leaves it at zero and
			// returns before anything is visited.
			_damageableCount = (damageables != null) ? damageables.Length : 0;
			// The distance falloff in every Visit overload is measured from this point.
			lastPosition = position;
			if (damageables == null)
			{
				return;
			}
			// This is kept so GetDamageableCountForParent can count the siblings of a wall or
			// floor.
			_damageables = damageables;
			foreach (IDamageable damageable in damageables)
			{
				damageable.AcceptProjectile(this);
			}
		}

		public override void Visit(Character character)
		{
			// The counter must go up before base.Visit, because the base method ends with
			// OnVisitComplete; counting afterwards would miss the final match.
			_damageVisitedCount++;
			base.Visit(character);
		}

		public override void Visit(Transport transport)
		{
			_damageVisitedCount++;
			base.Visit(transport);
		}

		public override void Visit(Wall wall)
		{
			if (GameRandom.random.Value > wall.Evasion)
			{
				// This starts from BaseDamage, not the modifiable Damage. Example: Absorbtion 0.2
				// and BaseDamage 100 give 80, and ArmorCoeff 0.25 then leaves 60 before
				// dispersion, crit and coefficients.
				DmgAfterAbsorbtion = (1f - wall.Absorbtion) * base.BaseDamage;
				bool criticalDamage = IsCriticalDamage();
				float wallDamage = DmgAfterAbsorbtion * (1f - wall.ArmorCoeff);
				float damage = DamageWithDispersion(wallDamage) * ((!criticalDamage) ? 1f : base.CriticalDamageMult) * base.DamageNonliveCoeff * ProjectileHelper.GetDamageCoefficient(wall, Radius, lastPosition, DamagePerDistCoefficient);
				// Splits the damage across hits on the same parent. With three hit walls that
				// share one Parent, each receives a third.
				int damageableCountForParent = GetDamageableCountForParent(wall.Parent);
				wall.AcceptDamage(damage / damageableCountForParent, criticalDamage, lastPosition, DamageProvider);
			}
			// The counter also goes up when the wall evades, so completion can still be reached.
			_damageVisitedCount++;
			OnVisitComplete();
		}

		public override void Visit(Floor floor)
		{
			if (GameRandom.random.Value > floor.Evasion)
			{
				DmgAfterAbsorbtion = (1f - floor.Absorbtion) * base.BaseDamage;
				bool criticalDamage = IsCriticalDamage();
				float floorDamage = DmgAfterAbsorbtion * (1f - floor.ArmorCoeff);
				float damage = DamageWithDispersion(floorDamage) * ((!criticalDamage) ? 1f : base.CriticalDamageMult) * base.DamageNonliveCoeff * ProjectileHelper.GetDamageCoefficient(floor, Radius, lastPosition, DamagePerDistCoefficient);
				int damageableCountForParent = GetDamageableCountForParent(floor.Parent);
				floor.AcceptDamage(damage / damageableCountForParent, criticalDamage, lastPosition, DamageProvider);
			}
			_damageVisitedCount++;
			OnVisitComplete();
		}

		public override void Visit(Wheel wheel)
		{
			_damageVisitedCount++;
			base.Visit(wheel);
		}

		public override void Visit(Boiler boiler)
		{
			_damageVisitedCount++;
			base.Visit(boiler);
		}

		public override void Visit(Ground ground)
		{
			_damageVisitedCount++;
			base.Visit(ground);
		}

		public override void Visit(EconomyItem item)
		{
			_damageVisitedCount++;
			base.Visit(item);
		}

		public override void Visit(Chest chest)
		{
			_damageVisitedCount++;
			base.Visit(chest);
		}

		protected override void OnVisitComplete()
		{
			// DamageComplete turns true only when every damageable in the array has been visited.
			if (_damageableCount == _damageVisitedCount)
			{
				base.AllowToDestroy = true;
				base.DamageComplete = true;
			}
		}

		private int GetDamageableCountForParent(object parent)
		{
			int count = 0;
			// A linear scan that compares references, so it costs one pass per wall or floor
			// visit.
			for (int i = 0; i < _damageables.Length; i++)
			{
				if (_damageables[i].Parent == parent)
				{
					count++;
				}
			}
			return count;
		}
	}
}
