/*
 * Reports true when two characters are more than the given number of cells apart on either the
 * column or the row axis, or when they are on different carriages. Each cell is found by looking
 * up the character's own carriage and mapping its position to a cell. For example, columns 3 and 5
 * on the same row with a radius of 1 give 2 > 1, which is true. With a radius of 2 the result is
 * false.
 */
using UnityEngine;

namespace GOAP
{
	public class CellDistanceCondition : SmartObject<CellDistanceCondition>, ICondition
	{
		private Character _character;
		private Character _neighborCharacter;
		private int _distance;

		public CellDistanceCondition() : base()
		{
		}

		public static CellDistanceCondition Instantiate(Character character, Character neighborCharacter, int radius)
		{
			CellDistanceCondition obj = Allocate();

			obj._character = character;
			obj._neighborCharacter = neighborCharacter;
			obj._distance = radius;

			return obj;
		}

		#region ICondition

		public bool IsCritical { get { return false; } }

		public bool IsSatisfied
		{
			get
			{
				// Both carriage lookups run before the parent comparison, so each character's
				// ParentId must resolve to a carriage.
				Cell characterCell = Singleton<CarriageManager>.instance.GetById(this._character.ParentId).GetCellForPos(this._character.Position);
				Cell neighborCharacterCell = Singleton<CarriageManager>.instance.GetById(this._neighborCharacter.ParentId).GetCellForPos(this._neighborCharacter.Position);

				return
					Mathf.Abs(characterCell.column - neighborCharacterCell.column) > this._distance ||
					Mathf.Abs(characterCell.row - neighborCharacterCell.row) > this._distance
					|| this._character.ParentId != this._neighborCharacter.ParentId;
			}
		}

		#endregion ICondition
	}
}
