/*
 * Brings a character to the detach cell on one side of a carriage joint, or to a free neighbour of
 * it. Once the character stands centred in the detach cell, it marks that cell occupied.
 * AI-controlled characters use the joint's tail slot and tail carriage; others use the head side.
 */
using UnityEngine;

namespace GOAP
{
	public class FindEmptyDetachSlotPrecondition : BasePrecondition<FindEmptyDetachSlotPrecondition>
	{
		private Character _character;
		private CarriageJoint _joint;

		public static FindEmptyDetachSlotPrecondition Instantiate(Character character, CarriageJoint joint)
		{
			var precondition = SmartObject<FindEmptyDetachSlotPrecondition>.Allocate();
			precondition._character = character;
			precondition._joint = joint;

			return precondition;
		}

		/// <summary>
		/// True only if the character may stay in the slot's cell and is already in that same cell.
		/// </summary>
		private bool IsSlotAvailable(CellSlot slotToCheck, Cell currentCell)
		{
			return slotToCheck.cell.CharacterCanStay(_character) && currentCell == slotToCheck.cell;
		}

		protected override IAction NextActionInternal
		{
			get
			{
				Cell currentCell = Singleton<CarriageManager>.instance.FindCurrentCell(_character);
				bool fromHeadToTail = _character.IsAIControlled;
				CellSlot detachSlot = fromHeadToTail ? _joint.TailSlot : _joint.HeadSlot;
				// Arrival case: the cell is occupied here and null is returned, which ends the
				// precondition. The centring tolerance is 0.01 units.
				if (IsSlotAvailable(detachSlot, currentCell) && Vector3.SqrMagnitude(_character.Position - currentCell.Position) <= 0.0001f)
				{
					currentCell.Occupy(_character);
					return null;
				}

				Carriage carriage = fromHeadToTail ? _joint.TailCarriage : _joint.HeadCarriage;
				Cell targetCell;

				if (detachSlot.cell.CharacterCanStay(_character))
				{
					targetCell = detachSlot.cell;
				}
				else
				{
					// The detach cell itself is unavailable, so only diameter 1 around it is
					// searched, on the carriage of the same side.
					targetCell = carriage.GetNearestEmptyCell(_character, detachSlot.cell, 1);
				}

				// targetCell can be null here if no neighbour is free, and then
				// there is no cell to move to.
				if (targetCell == null)
				{
					return null;
				}
				// Reached, for example, when the character stands in a neighbour cell, or in the
				// detach cell but off-centre.
				if (currentCell != targetCell || Vector3.SqrMagnitude(_character.Position - targetCell.Position) > 0.0001f)
				{
					var moveAction = Planner.MoveToCellAction(_character, carriage, targetCell);
					return moveAction;
				}
				return null;
			}
		}
	}
}
