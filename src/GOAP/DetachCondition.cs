/*
 * Reports true when the character is not in the joint's relevant slot cell. That is the tail slot
 * for AI-controlled characters and the head slot for all others. The result is recomputed on each
 * read.
 */
namespace GOAP
{
	public class DetachCondition : SmartObject<DetachCondition>, ICondition
	{
		private Character _character;
		private CarriageJoint _joint;

		public DetachCondition()
			: base()
		{
		}

		public static DetachCondition Instantiate(Character character, CarriageJoint joint)
		{
			DetachCondition obj = Allocate();

			obj._character = character;
			obj._joint = joint;

			return obj;
		}

		#region ICondition

		public bool IsCritical { get { return false; } }

		public bool IsSatisfied
		{
			get
			{
				if (this._character.IsAIControlled)
				{
					return !this._joint.TailSlot.cell.IsOccupied(this._character);
				}

				return !this._joint.HeadSlot.cell.IsOccupied(this._character);
			}
		}

		#endregion ICondition
	}
}
