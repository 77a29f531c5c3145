/*
 * Lets an enemy uncouple a joint of the user train. The enemy must be on a carriage other than the
 * locomotive, and the train must have at least two carriages and be moving. Detaching is offered
 * when the joint's tail-slot cell could hold the character or is held by someone whose IsEnemy
 * differs from the character's.
 */
namespace GOAP {
    public class EnemyDetachPrecondition : BasePrecondition<EnemyDetachPrecondition> {
        private Character _character;

        public static EnemyDetachPrecondition Instantiate(Character character) {
            var precondition = Allocate();
            precondition._character = character;
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                if (!_character.IsConnectedToTrain) {
                    return null;
                }
                var carriageIndex = Train.userTrain.GetCarriageIndexBy(_character);
                if (carriageIndex < 0) {
                    return null;
                }
                var carriage = Train.userTrain.Carriages[carriageIndex];
                if (carriage.IsLocomotive) {
                    return null;
                }
                // A speed at or below 0.1 is treated as stopped, and no detach is offered then.
                if (Train.userTrain.CarriagesCount < 2 || Train.userTrain.Speed <= 0.1f) {
                    return null;
                }

                // A character on carriage index 3 uses joint 2, the one shared with the previous
                // carriage; index 0 falls back to joint 0.
                var jointIndex = carriageIndex == 0 ? 0 : carriageIndex - 1;

                var joint = Train.userTrain.GetJoint(jointIndex);

                var charInHead = Singleton<CharacterManager>.instance.GetById(joint.TailSlot.cell.CharacterId);

                if (joint.TailSlot.cell.CharacterCanStay(_character) || (charInHead != null && charInHead.IsEnemy != _character.IsEnemy)) {
                    var action = Planner.DetachAction(_character, joint);
                    // A halt condition bound to this character and joint is attached to the action
                    // before it is returned.
                    action.AddCondition(EnemyDetachHaltCondition.Instantiate(_character, joint));
                    return action;
                }

                return null;
            }
        }
    }
}
