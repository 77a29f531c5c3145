/*
 * Reports the character's IsUntouchable flag, read fresh on every evaluation rather than stored.
 */
namespace GOAP
{
	public class ChangeCarriageCondition : SmartObject<ChangeCarriageCondition>, ICondition
	{
		private Character _character;

		public ChangeCarriageCondition()
			: base()
		{
		}

		public static ChangeCarriageCondition Instantiate(Character character)
		{
			ChangeCarriageCondition obj = Allocate();

			obj._character = character;

			return obj;
		}

		#region ICondition

		public bool IsCritical { get { return false; } }

		public bool IsSatisfied
		{
			get
			{
				return this._character.IsUntouchable;
			}
		}
		#endregion ICondition
	}
}
