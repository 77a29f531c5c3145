/*
 * A critical condition that is true while the heal zone's Enabled flag is off, read on every
 * evaluation.
 */
namespace GOAP
{
	public class IsHealZoneDisabledCondition : SmartObject<IsHealZoneDisabledCondition>, ICondition
	{
		private HealZone _healZone;

		public IsHealZoneDisabledCondition() : base()
		{
		}

		public static IsHealZoneDisabledCondition Instantiate(HealZone healZone)
		{
			IsHealZoneDisabledCondition obj = Allocate();

			obj._healZone = healZone;

			return obj;
		}

		#region ICondition

		public bool IsCritical { get { return true; } }

		public bool IsSatisfied
		{
			get
			{
				return !_healZone.Enabled;
			}
		}

		#endregion ICondition
	}
}
