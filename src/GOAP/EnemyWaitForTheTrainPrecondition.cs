/*
 * Holds an enemy in place for a frame while the user train is still far away. It applies to
 * enemies off the carriages that are allowed to board, have DoctorId -1, and either have no
 * waypoint target or one that is over.
 */
using UnityEngine;

namespace GOAP {
    public class EnemyWaitForTheTrainPrecondition : BasePrecondition<EnemyWaitForTheTrainPrecondition> {
        public static EnemyWaitForTheTrainPrecondition Instantiate(Character character) {
            var precondition = Allocate();
            precondition.ne = character;
            precondition.Kind = EPreconditionKind.EnemyWaitForTheTrain;
            
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                if (ne.IsConnectedToCarriage || !ne.EnableTrainEntering || ne.DoctorId != -1) {
                    return null;
                }
                if (ne.WaypointTarget != null && !ne.WaypointTarget.IsOver) {
                    return null;
                }

                Carriage carriage;
                var target = Train.userTrain.FindNearestSpawnPointForEnemy(ne, out carriage);

                if (target == null) {
                    return null;
                }

                var dir = target.Position - ne.Position;
                dir.y = 0;
                // Distance is horizontal and compared squared against 100, so the wait continues
                // while the nearest spawn point is 10 units or more away.
                if (dir.sqrMagnitude >= 10 * 10) {
                    return Planner.WaitOneFrameAction(ne);
                }

                return null;
            }
        }
    }
}
