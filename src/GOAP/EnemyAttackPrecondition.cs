/*
 * Makes an enemy outside the carriages open ranged fire. This happens when its primary weapon has
 * bullets and no remaining shot delay, and a visible enemy lies within attack range inside its
 * sector.
 */
namespace GOAP {
    public class EnemyAttackPrecondition : BasePrecondition<EnemyAttackPrecondition> {
        private Character _character;

        public static EnemyAttackPrecondition Instantiate(Character character) {
            var precondition = Allocate();
            precondition._character = character;
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                if (_character.IsConnectedToCarriage) {
                    return null;
                }

                var weapon = _character.GetWeaponByType(EWeapon.PrimaryWeapon);
                if (weapon != null && weapon.HasBullets && weapon.ShotDelay <= 0) {
                    // Riders aim with their transport's attack sector, while characters on foot
                    // use their own action angle.
                    var sector = _character.IsRider ? _character.TransportAttackSector : _character.ActionAngle;
                    // The enemy found here only gates the action; the returned action receives
                    // just the character.
                    var enemy = Singleton<CharacterManager>.instance.GetNearestVisibleEnemyInRangedSector(_character, _character.AttackRange, sector);
                    if (enemy != null) {
                        return Planner.RangeAttackAIAction(_character);
                    }
                }

                return null;
            }
        }
    }
}
