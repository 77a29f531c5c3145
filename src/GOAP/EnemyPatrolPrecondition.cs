/*
 * Moves an enemy on the user train between neighbouring carriages. At the first carriage
 * FlipPatrolDirection is set and at the last it is cleared. When set, the joint at the current
 * index and its tail carriage are used; when cleared, the joint before it and its head carriage
 * are used. The enemy then moves to an empty cell near that carriage's joint slot cell.
 */
namespace GOAP {
    public class EnemyPatrolPrecondition : BasePrecondition<EnemyPatrolPrecondition> {
        private Character _character;

        public static EnemyPatrolPrecondition Instantiate(Character character) {
            var precondition = Allocate();
            precondition._character = character;
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                if (!_character.IsConnectedToCarriage) {
                    return null;
                }
                if (Train.userTrain.CarriagesCount < 2) {
                    return null;
                }
                var currentCarriageIndex = Train.userTrain.GetCarriageIndexBy(_character);
                // With three carriages, index 0 sets the flag, index 2 clears it, and index 1
                // keeps whatever value was last stored.
                if (currentCarriageIndex <= 0) {
                    _character.FlipPatrolDirection = true;
                }
                else if (currentCarriageIndex >= Train.userTrain.CarriagesCount - 1) {
                    _character.FlipPatrolDirection = false;
                }
                CarriageJoint jointPoint;
                Carriage carriageToMove;
                Cell nodeToStay;
                if (_character.FlipPatrolDirection) {
                    jointPoint = Train.userTrain.GetJoint(currentCarriageIndex);
                    carriageToMove = jointPoint.TailCarriage;
                    nodeToStay = jointPoint.TailSlot.cell;
                }
                else {
                    jointPoint = Train.userTrain.GetJoint(currentCarriageIndex - 1);
                    carriageToMove = jointPoint.HeadCarriage;
                    nodeToStay = jointPoint.HeadSlot.cell;
                }

                Cell cell = null;
                var iterator = 1;
                // The third search argument steps from 1 to 8, stopping at the first cell found.
                // Only if all eight fail is the same sequence repeated with the last argument
                // false.
                while (cell == null && iterator <= 8) {
                    cell = carriageToMove.GetNearestEmptyCell(_character, nodeToStay, iterator++, true);
                }

                if (cell == null) {
                    iterator = 1;
                    while (cell == null && iterator <= 8) {
                        cell = carriageToMove.GetNearestEmptyCell(_character, nodeToStay, iterator++, false);
                    }
                }

                return cell == null ? null : Planner.MoveToCellAction(_character, carriageToMove, cell, null, true);
            }
        }
    }
}
