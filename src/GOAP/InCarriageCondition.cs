/*
 * A critical condition that is true while the attackable is connected to a carriage, read live on
 * every evaluation.
 */
using UnityEngine;

namespace GOAP
{
	public class InCarriageCondition : SmartObject<InCarriageCondition>, ICondition
	{
		private IAttackable _character;

		public InCarriageCondition() : base()
		{
		}

		public static InCarriageCondition Instantiate(IAttackable character)
		{
			InCarriageCondition obj = Allocate();

			obj._character = character;

			return obj;
		}

		#region ICondition

		public bool IsCritical { get { return true; } }

		public bool IsSatisfied
		{
			get
			{
				return this._character.IsConnectedToCarriage;
			}
		}

		#endregion ICondition
	}
}
