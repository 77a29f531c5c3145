/*
 * A critical condition that is true for a null target, for Hp at or below zero, or for a Character
 * whose primary state is PrepareDeath.
 */
using UnityEngine;

namespace GOAP
{
	public class IsDeadCondition : SmartObject<IsDeadCondition>, ICondition
	{
		private IAttackable _attackable;

		public IsDeadCondition() : base()
		{
		}

		public static IsDeadCondition Instantiate(IAttackable character)
		{
			IsDeadCondition obj = Allocate();

			obj._attackable = character;

			return obj;
		}

		#region ICondition
		public bool IsCritical { get { return true; } }

		public bool IsSatisfied
		{
			get
			{
				// A null target counts as dead, so the Hp read below never sees null.
				if (_attackable == null)
				{
					return true;
				}

				var isPreparedForDeath = false;
				// Only Character instances are checked for PrepareDeath. Other attackables are
				// judged by Hp alone.
				var character = _attackable as Character;

				if (character != null)
				{
					if (character.PrimaryState == BaseState.Factory.PrepareDeath)
					{
						isPreparedForDeath = true;
					}
				}

				return _attackable.Hp <= 0 || isPreparedForDeath;
			}
		}
		#endregion  ICondition
	}
}
