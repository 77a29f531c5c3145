/*
 * Reports true when FireManager finds a fire nearest to the character within its carriage's grid.
 */
using UnityEngine;

namespace GOAP
{
	public class FireAroundCondition : SmartObject<FireAroundCondition>, ICondition
	{
		private Character _character;

		public FireAroundCondition() : base()
		{
		}

		public static FireAroundCondition Instantiate(Character character)
		{
			FireAroundCondition obj = Allocate();

			obj._character = character;

			return obj;
		}

		#region ICondition

		public bool IsCritical { get { return false; } }

		public bool IsSatisfied
		{
			get
			{
				Carriage carriage = Singleton<CarriageManager>.instance.GetById(_character.ParentId);
				if (carriage != null)
				{
					return Singleton<FireManager>.instance.GetNearestInCarriage(carriage.Grid, _character.Position) != null;
				}
				// If the character's ParentId resolves to no carriage, the condition counts as
				// satisfied.
				return true;
			}
		}

		#endregion ICondition
	}
}
