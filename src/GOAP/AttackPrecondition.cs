/*
 * Returns a general attack for a character connected to the train that holds a melee or a ranged
 * weapon. The attack is aimed at the given enemy or, when that is missing or dead, at the nearest
 * enemy in the character's carriage.
 */
namespace GOAP {
    public class AttackPrecondition : BasePrecondition<AttackPrecondition> {
        private Character _character;
        private IAttackable _enemy;

        public static AttackPrecondition Instantiate(Character character, IAttackable enemy = null) {
            var action = Allocate();
            action._character = character;
            action._enemy = enemy;

            return action;
        }

        protected override IAction NextActionInternal {
            get {
                if (!_character.IsConnectedToTrain) {
                    return null;
                }
                if (_character.RangedWeapon == null && _character.MeleeWeapon == null) {
                    return null;
                }

                var enemy = _enemy;
                if (enemy == null || enemy.Hp <= 0) {
                    enemy = Singleton<CharacterManager>.instance.GetNearestEnemyInCarriage(_character);
                    if (enemy == null) {
                        return null;
                    }
                }
                // A target that is not attached to a carriage yields no action, whether it was
                // passed in or looked up.
                if (!enemy.IsConnectedToCarriage) {
                    return null;
                }

                return Planner.AttackAction(_character, enemy);
            }
        }
    }
}
