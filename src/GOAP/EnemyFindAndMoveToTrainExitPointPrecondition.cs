/*
 * Sends an enemy toward the train's exit point. It applies to an enemy on foot that may board, has
 * suitable entry points and has not yet visited its exit point, and that is neither on a carriage
 * nor tied to a doctor. A free same-side spawn point must exist on the user train. The enemy then
 * gets a find-tactical-point, move and attack action for its highest skill, with the final
 * argument set to true.
 */
namespace GOAP {
    public class EnemyFindAndMoveToTrainExitPointPrecondition : BasePrecondition<EnemyFindAndMoveToTrainExitPointPrecondition> {
        public static EnemyFindAndMoveToTrainExitPointPrecondition Instantiate(Character character) {
            var precondition = Allocate();
            precondition.ne = character;
            precondition.Kind = EPreconditionKind.EnemyFindAndMoveToTrainExitPoint;

            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                if (ne.IsRider || ne.TrainExitPointVisited || !ne.EnableTrainEntering || !ne.HasSuitablePointsToEnterTrain() || 
                    ne.IsConnectedToCarriage || ne.DoctorId != -1) {
                    return null;
                }

                Carriage carriage;
                var spawnPointPoint = 
                    Train.userTrain.FindNearestFreeSameSideSpawnPointForEnemy(ne.Position, out carriage, false, false);

                if (spawnPointPoint == null) {
                    return null;
                }

                var directVector = spawnPointPoint.Position - ne.Position;
                // The vertical component is zeroed so that only horizontal distance is compared,
                // squared, against the configured minimum.
                directVector.y = 0;
                var minDistance = BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.enemyMinDistanceToEnterCarriage;
                if (directVector.sqrMagnitude < minDistance*minDistance && ne.TrainExitPointVisited) {
                    return null;
                }

                return Planner.FindTacticalPointMoveAndAttackAction(ne, ne.GetHighestSkillKind(), true); 
            }
        }
    }
}
