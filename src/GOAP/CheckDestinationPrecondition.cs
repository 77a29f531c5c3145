/*
 * Redirects a character whose target cell is taken by someone else. It searches the character's
 * own carriage, found through ParentId, for an empty cell near that target and moves there unless
 * already standing on it. A target cell that is free, held by the character itself or disabled
 * needs no action.
 */
using UnityEngine;

namespace GOAP {
    public class CheckDestinationPrecondition : BasePrecondition<CheckDestinationPrecondition> {
        private Character _character;
        private Cell _targetCell;

        public static CheckDestinationPrecondition Instantiate(Character character, Cell targetCell) {
            var precondition = Allocate();
            precondition._character = character;
            precondition._targetCell = targetCell;
            
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                if (_targetCell != null && _targetCell.IsOccupiedByAny && !_targetCell.IsOccupied(_character) && !_targetCell.IsDisabled) {
                    var newcell = Singleton<CarriageManager>.instance.GetById(_character.ParentId);
                    // A null result from this search means no alternative cell exists and no move
                    // is planned.
                    var cell = newcell.GetNearestEmptyCell(_character, _targetCell, 1, true);
                    
                    if (cell == null) {
                        return null;
                    }
                    var curCell = newcell.GetCellForPos(_character.Position);
                    // The move is skipped only when the character is on the found cell and within
                    // 0.01 units, squared 0.0001, of its centre.
                    if (curCell != cell || Vector3.SqrMagnitude(curCell.Position - _character.Position) > 0.0001f) {
                        return Planner.MoveToCellAction(_character, newcell, cell, null, true);
                    }
                }

                return null;
            }
        }
    }
}
