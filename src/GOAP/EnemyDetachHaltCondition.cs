/*
 * True only when an enemy is in the character's carriage and the joint's DetachDuration has
 * reached the enemyDetachTimeToHalt threshold. With a threshold of 3, a duration of 2.5 gives
 * false even with an enemy present, while 3 gives true.
 */
namespace GOAP
{
	public class EnemyDetachHaltCondition : SmartObject<EnemyDetachHaltCondition>, ICondition
	{
		private Character _character;
		private CarriageJoint _joint;

		public EnemyDetachHaltCondition() : base()
		{
		}

		public static EnemyDetachHaltCondition Instantiate(Character character, CarriageJoint joint)
		{
			EnemyDetachHaltCondition obj = Allocate();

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
				if ((Singleton<CharacterManager>.instance.GetNearestEnemyInCarriage(_character) != null)
					&& (_joint.DetachDuration >= SpecialModifiersCharacter.Context.enemyDetachTimeToHalt))
				{
					return true;
				}

				return false;
			}
		}

		#endregion ICondition
	}
}
