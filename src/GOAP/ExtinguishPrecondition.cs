/*
 * Sends a character to put out the nearest fire in the carriage given by its ParentId, when the
 * fire manager counts at least one fire there. The search runs over that carriage's grid from the
 * character's position, and if it finds no fire, or the count is zero, no action is returned.
 */
namespace GOAP {
    public class ExtinguishPrecondition : BasePrecondition<ExtinguishPrecondition> {
        private Character _character;

        public static ExtinguishPrecondition Instantiate(Character character) {
            var precondition = Allocate();
            precondition._character = character;
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                if (Singleton<FireManager>.instance.GetCountForParent(_character.ParentId) > 0) {
                    var carriage = Singleton<CarriageManager>.instance.GetById(_character.ParentId);
                    var fire = Singleton<FireManager>.instance.GetNearestInCarriage(carriage.Grid, _character.Position, true);
                    return fire == null ? null : Planner.ExtinguishFireAction(_character, carriage, fire, null, false);
                }
                return null;
            }
        }
    }
}
