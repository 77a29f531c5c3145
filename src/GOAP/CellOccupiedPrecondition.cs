/*
 * Drives a character onto a specific cell and, if requested, turns it toward a direction once it
 * is there. Each evaluation first asks for a move while the character is on another cell or off
 * the cell centre. After that it asks for a rotation when one is wanted and needed, and it returns
 * null when nothing is left to do.
 */
using UnityEngine;

namespace GOAP {
    public class CellOccupiedPrecondition : BasePrecondition<CellOccupiedPrecondition> {
        private Character _character;
        private Carriage _carriage;
        private Cell _cell;
        private bool _checkDestination;
        private bool _afterMoveRotation;
        private OnActionCompleteDelegate _onComplete;
        private Vector3 _rotationTarget;

        /// <summary>
        /// Leaving rotationTarget at its default zero vector makes the rotation use the cell's own
        /// ActionDirection instead.
        /// </summary>
        public static CellOccupiedPrecondition Instantiate(Character character, Carriage carriage, Cell cell, bool checkdestination, OnActionCompleteDelegate onCompleteDelegate = null, bool rotateToTarget = false, Vector3 rotationTarget = default(Vector3)) {
            var precondition = Allocate();
            precondition._character = character;
            precondition._afterMoveRotation = rotateToTarget;
            precondition._carriage = carriage;
            precondition._cell = cell;
            precondition._checkDestination = checkdestination;
            precondition._onComplete = onCompleteDelegate;
            precondition._rotationTarget = rotationTarget;
            
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                var currentCell = Singleton<CarriageManager>.instance.FindCurrentCell(_character);
                var sqDist = Vector3.SqrMagnitude(_character.Position - _cell.Position);

                // The threshold is squared: 0.0001 corresponds to 0.01 units, so a character 0.02
                // units off centre, squared 0.0004, still gets a move.
                if (currentCell != _cell || sqDist > 0.0001f) {
                    // An untouchable character gets no move and falls through to the rotation
                    // check, which still requires it to be within the centre threshold.
                    if (!_character.IsUntouchable) {
                        return Planner.MoveToCellAction(_character, _carriage, _cell, _onComplete, _checkDestination);
                    }
                }

                if (_afterMoveRotation && sqDist <= 0.0001f) {
                    var dir = _rotationTarget == default(Vector3) ? _cell.ActionDirection : _rotationTarget;
                    var target = new DummyDirectionTarget(_cell.Position + dir);
                    if (DirectionTarget.ShouldRotate(_character, target.Position, _character.ActionAngle)) {
                        return Planner.RotateToTargetAction(_character, target);
                    }
                }

                return null;
            }
        }
    }
}
