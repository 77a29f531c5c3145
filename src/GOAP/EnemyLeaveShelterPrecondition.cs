/*
 * Makes an enemy that holds a tactical-point slot release it, regardless of any other state. With
 * SlotId at -1 there is nothing to release and no action is returned.
 */
namespace GOAP {
    public class EnemyLeaveShelterPrecondition : BasePrecondition<EnemyLeaveShelterPrecondition> {
        private Character _character;

        public static EnemyLeaveShelterPrecondition Instantiate(Character character) {
            var precondition = Allocate();
            precondition._character = character;
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                if (_character.SlotId == -1) {
                    return null;
                }

                return Planner.ReleaseSlotAction(_character);
            }
        }
    }
}
