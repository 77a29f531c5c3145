/*
 * Despite its name, this reports the negation: it is true while the attackable is not connected to
 * a carriage, the opposite of InCarriageCondition.
 */
using UnityEngine;

namespace GOAP
{
	public class IsConnectedToCarriageCondition : SmartObject<IsConnectedToCarriageCondition>, ICondition
	{
		private IAttackable _character;

		public IsConnectedToCarriageCondition() : base()
		{
		}

		public static IsConnectedToCarriageCondition Instantiate(IAttackable character)
		{
			IsConnectedToCarriageCondition obj = Allocate();

			obj._character = character;

			return obj;
		}

		#region ICondition

		public bool IsCritical { get { return true; } }

		public bool IsSatisfied
		{
			get
			{
				return !this._character.IsConnectedToCarriage;
			}
		}

		#endregion ICondition
	}
}
