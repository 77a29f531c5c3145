/*
 * Lets a mounted enemy keep attacking while it approaches the user train. It applies only to a
 * rider that is off the carriages, allowed to enter the train and has DoctorId -1. It then looks
 * up the nearest enemy spawn point on the train and returns a move-and-attack action while the
 * rider is still away from it.
 */
namespace GOAP {
    public class EnemyAttackAndMovePrecondition : BasePrecondition<EnemyAttackAndMovePrecondition> {
        private Character character;

        public static EnemyAttackAndMovePrecondition Instantiate(Character character) {
            var precondition = Allocate();
            precondition.character = character;
            precondition.Kind = EPreconditionKind.EnemyAttackAndMove;
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                if (!character.IsRider || character.IsConnectedToCarriage || !character.EnableTrainEntering || character.DoctorId != -1) {
                    return null;
                }

                Carriage carriage;
                var target = Train.userTrain.FindNearestSpawnPointForEnemy(character, out carriage);

                if (target == null) {
                    return null;
                }

                var dir = target.Position - character.Position;
                dir.y = 0;
                // Only horizontal distance counts, and 1.5 is a squared value, so the action stops
                // once the rider is within about 1.22 units.
                if (dir.sqrMagnitude >= 1.5f) {
                    return Planner.AttackAndMoveActionRider(character);
                }

                return null;
            }
        }
    }
}
