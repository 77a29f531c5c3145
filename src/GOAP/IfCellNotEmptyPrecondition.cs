/*
 * Keeps a character that is attached to the train settled in a cell. If its cell is one it may
 * stay in, the character recentres and then occupies it. If not, it moves to a free neighbour
 * cell. Both branches wait until the character has reached its current moving target.
 */
using UnityEngine;

namespace GOAP
{
    /// <summary>
    /// Checks if character should move out of his cell (used in Respond behaviour).
    /// </summary>
    public class IfCellNotEmptyPrecondition : BasePrecondition<IfCellNotEmptyPrecondition>
    {
        private Character _character;
        private Cell _targetCell;

        public static IfCellNotEmptyPrecondition Instantiate(Character character)
        {
            var precondition = SmartObject<IfCellNotEmptyPrecondition>.Allocate();
            precondition._character = character;
            // Left null here and recomputed from the character's position on every evaluation.
            precondition._targetCell = null;

            return precondition;
        }

        protected override IAction NextActionInternal
        {
            get
            {
                if (!_character.IsConnectedToTrain) return null;
                var carriage = Singleton<CarriageManager>.instance.GetById(_character.ParentId);
                if (carriage == null) return null;
                _targetCell = carriage.GetCellForPos(_character.Position);
                bool canStay = _targetCell.CharacterCanStay(_character);
                bool isOccupied = _targetCell.IsOccupied(_character);

                if (canStay)
                {
                    // Until the current moving target is reached, this branch returns null without
                    // moving or occupying.
                    if (_character.IsMovingTargetReached)
                    {
                        var distSqr = Vector3.SqrMagnitude(_targetCell.Position - _character.Position);
                        // If the character is more than 0.01 units off-centre, it first moves back
                        // to the same cell's centre before claiming it.
                        if (distSqr > 0.0001f)
                        {
                            return Planner.MoveToCellAction(_character, carriage, _targetCell);
                        }
                        // isOccupied was read earlier with this character passed in, and the cell
                        // is claimed only when that check was false.
                        if (!isOccupied)
                        {
                            _targetCell.Occupy(_character);
                        }
                    }

                    return null;
                }

                if (!_character.IsMovingTargetReached) return null;
                // Only diameter 1 is tried. With no free neighbour, the character stays where it
                // is and null is returned.
                var emptyCell = carriage.GetNearestEmptyCell(_character, _targetCell, 1);
                if (emptyCell == null) return null;

                return Planner.MoveToCellAction(_character, carriage, emptyCell);
            }
        }
    }
}
