/*
 * Requests a potion-consuming action whenever the character reports potions it has not yet
 * consumed. With none left the precondition yields null and asks for nothing.
 */
namespace GOAP {
    public class ConsumePrecondition : BasePrecondition<ConsumePrecondition> {
        private Character _character;

        public static ConsumePrecondition Instantiate(Character character) {
            var precondition = Allocate();
            precondition._character = character;
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                if (_character.HaveNotConsumedPotions) {
                    return Planner.ConsumePotionsAction(_character);
                }
                return null;
            }
        }
    }
}
