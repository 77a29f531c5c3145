/*
 * A critical condition that is true while CharacterManager finds any nearest enemy in the
 * character's carriage.
 */
using UnityEngine;

namespace GOAP
{
	public class EnemyAroundCondition : SmartObject<EnemyAroundCondition>, ICondition
	{
		private Character _character;

		public EnemyAroundCondition()
			: base()
		{
		}

		public static EnemyAroundCondition Instantiate(Character character)
		{
			EnemyAroundCondition obj = Allocate();

			obj._character = character;

			return obj;
		}

		#region ICondition

		public bool IsCritical { get { return true; } }

		public bool IsSatisfied
		{
			get
			{
				return Singleton<CharacterManager>.instance.GetNearestEnemyInCarriage(this._character) != null;
			}
		}

		#endregion ICondition
	}
}
