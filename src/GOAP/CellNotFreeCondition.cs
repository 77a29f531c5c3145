/*
 * Reports whether a cell is unusable for a character: either occupied by someone else or disabled.
 */
namespace GOAP
{
	public class CellNotFreeCondition : SmartObject<CellNotFreeCondition>, ICondition
	{
		private Character _character;
		private Cell _cell;

		public CellNotFreeCondition()
			: base()
		{
		}

		public static CellNotFreeCondition Instantiate(Character character, Cell cell)
		{
			CellNotFreeCondition obj = Allocate();

			obj._character = character;
			obj._cell = cell;

			return obj;
		}

		#region ICondition

		public bool IsCritical { get { return false; } }

		public bool IsSatisfied
		{
			get
			{
				// A cell held only by this character counts as free. A disabled cell counts as not
				// free regardless of who occupies it.
				bool isOccupied = this._cell.IsOccupiedByAny && !this._cell.IsOccupied(this._character);
				return isOccupied || this._cell.IsDisabled;
			}
		}

		#endregion ICondition
	}
}
