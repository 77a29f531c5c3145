/*
 * A critical condition that is true when the fix point's Hp is at or below zero or its primary
 * state is Disabled.
 */
namespace GOAP
{
	public class FixPointCondition :  SmartObject<FixPointCondition>, ICondition
	{
		private FixPoint _fixPoint;

		public FixPointCondition() : base()
		{
		}

		public static FixPointCondition Instantiate(FixPoint fixPoint)
		{
			FixPointCondition obj = Allocate();

			obj._fixPoint = fixPoint;

			return obj;
		}

		#region ICondition

		public bool IsCritical { get { return true; } }

		public bool IsSatisfied
		{
			get
			{
				return (this._fixPoint.Hp <= 0) || (this._fixPoint.PrimaryState == BaseState.Factory.Disabled);
			}
		}
		#endregion ICondition
	}
}
