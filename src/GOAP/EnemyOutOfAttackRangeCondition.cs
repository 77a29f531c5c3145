/*
 * Reports true when the ally cannot hit the enemy with the given weapon. For an enemy not
 * connected to a carriage, there is a second test: the enemy must also lie within the sector of
 * the ally's current cell.
 */
namespace GOAP
{
	public class EnemyOutOfAttackRangeCondition : SmartObject<EnemyOutOfAttackRangeCondition>, ICondition
	{
		private IAttackable _enemy;
		private Character _ally;
		private Weapon _weapon;

		public EnemyOutOfAttackRangeCondition()
			: base()
		{
		}

		public static EnemyOutOfAttackRangeCondition Instantiate(Character ally, IAttackable enemy, Weapon weapon)
		{
			EnemyOutOfAttackRangeCondition obj = Allocate();

			obj._enemy = enemy;
			obj._ally = ally;
			obj._weapon = weapon;

			return obj;
		}

		#region ICondition

		public bool IsCritical { get { return false; } }

		public bool IsSatisfied
		{
			get
			{
				// The range check runs once up front and is reused by both branches.
				var inRange = PlannerHelper.InWeaponRange(this._ally, this._enemy, this._weapon);
				if (!this._enemy.IsConnectedToCarriage)
				{
					Cell allyCell = Singleton<CarriageManager>.instance.FindCurrentCell(_ally);
					// The sector test receives the negation of IsStanding, so it differs depending
					// on whether the ally is standing.
					if (!allyCell.IsInSector(_enemy.Position, !_ally.IsStanding) || !inRange)
					{
						return true;
					}
				}
				else
				{
					if (!inRange)
					{
						return true;
					}
				}
				return false;
			}
		}

		#endregion ICondition
	}
}
