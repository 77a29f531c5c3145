/*
 * Checks, in order, whether an enemy is off the carriages, holds a slot, is not set on attacking
 * and should stay in battle. Every outcome of these checks returns null, so no action is produced.
 */
namespace GOAP {
    public class EnemyHidePrecondition : BasePrecondition<EnemyHidePrecondition> {
        private Character _character;

        public static EnemyHidePrecondition Instantiate(Character character) {
            var precondition = Allocate();
            precondition._character = character;
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                if (_character.IsConnectedToCarriage) {
                    return null;
                }
                // A SlotId of -1 is treated as holding no slot.
                if (_character.SlotId == -1) {
                    return null;
                }
                if (_character.ShouldAttack()) {
                    return null;
                }
                if (!_character.ShouldStayInBattle()) {
                    return null;
                }

                return null;
            }
        }
    }
}
