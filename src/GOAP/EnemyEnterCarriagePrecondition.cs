/*
 * Gets an enemy from outside into the user train. A rider boards straight from its transport when
 * the transport allows jumping in and a rider spawn point lies within the configured rider
 * distance. An enemy on foot must be allowed to enter, not yet be on a carriage and have visited
 * its exit point. It walks to the nearest free same-side spawn point and boards once it is inside
 * the configured enemy distance. Either way, WarningState is cleared just before boarding.
 */
using UnityEngine;

namespace GOAP {
    public class EnemyEnterCarriagePrecondition : BasePrecondition<EnemyEnterCarriagePrecondition> {
        public static EnemyEnterCarriagePrecondition Instantiate(Character character) {
            var precondition = Allocate();
            precondition.ne = character;
            precondition.Kind = EPreconditionKind.EnemyEnterCarriage;
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                Carriage carriage;
                Cell targetForRider = null;
                // Every rider path returns inside this block, so riders never reach the on-foot
                // checks below.
                if (ne.IsRider) {
                    var transport = Singleton<TransportManager>.instance.GetById(ne.ParentId);
                    if (transport == null || !transport.IsRiderCanJumpIn()) {
                        return null;
                    }

                    targetForRider = Train.userTrain.FindRiderSpawnPoint(transport.Position, transport.Direction, out carriage, true, true);

                    if (targetForRider == null) {
                        return null;
                    }

                    var dir = targetForRider.Position - ne.Position;
                    dir.y = 0;
                    var maxDist = BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.riderMinDistanceToEnterCarriage;
                    // Distances are horizontal and compared squared: with a limit of 2, a spawn
                    // point 3 units away (9 ≥ 4) blocks boarding.
                    if (dir.sqrMagnitude >= maxDist * maxDist) {
                        return null;
                    }

                    ne.WarningState = false;
                    return Planner.EnterTrainAction(ne);
                }

                if (ne.IsConnectedToCarriage || !ne.EnableTrainEntering || !ne.TrainExitPointVisited) {
                    return null;
                }

                var target = 
                    Train.userTrain.FindNearestFreeSameSideSpawnPointForEnemy(ne.Position, out carriage, false, false);

                if (target == null) {
                    return null;
                }

                var directVector = target.Position - ne.Position;
                directVector.y = 0;
                var minDistance = BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.enemyMinDistanceToEnterCarriage;
                // Outside the limit, a move toward the spawn point position is returned; boarding
                // only happens within it.
                if (directVector.sqrMagnitude >= minDistance * minDistance) {
                    return Planner.MoveToAction(ne, target.Position, true);
                }

                ne.WarningState = false;
                return Planner.EnterTrainAction(ne);
            }
        }
    }
}
