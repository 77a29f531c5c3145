/*
 * Sends an enemy to find a tactical point suited to its highest skill, move there and attack. The
 * enemy must be on foot, off the carriages, not due to go inside the train and with DoctorId -1.
 */
namespace GOAP {
    public class EnemyCheckSkillsFindTargetsAccordinglyPrecondition : BasePrecondition<EnemyCheckSkillsFindTargetsAccordinglyPrecondition> {
        public static EnemyCheckSkillsFindTargetsAccordinglyPrecondition Instantiate(Character character) {
            var precondition = Allocate();
            precondition.ne = character;
            precondition.Kind = EPreconditionKind.EnemyCheckSkillsFindTargetsAccordingly;
            
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                if (ne.IsRider || ne.IsConnectedToCarriage || ne.ShouldGoInsideTrain() || ne.DoctorId != -1) {
                    return null;
                }
                
                // The false argument is what distinguishes this call from the one in
                // EnemyFindAndMoveToTrainExitPointPrecondition, which passes true.
                return Planner.FindTacticalPointMoveAndAttackAction(ne, ne.GetHighestSkillKind(), false);
            }
        }
    }
}
