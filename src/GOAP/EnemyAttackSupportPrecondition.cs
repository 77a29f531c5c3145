/*
 * Supplies ranged fire for an enemy that is neither on a carriage nor due to go inside the train,
 * whenever its primary weapon has bullets and no remaining shot delay.
 */
namespace GOAP {
    public class EnemyAttackSupportPrecondition : BasePrecondition<EnemyAttackSupportPrecondition> {
        public static EnemyAttackSupportPrecondition Instantiate(Character character) {
            var precondition = Allocate();
            precondition.ne = character;
            precondition.Kind = EPreconditionKind.EnemyAttackSupport;

            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                if (ne.IsConnectedToCarriage || ne.ShouldGoInsideTrain()) {
                    return null;
                }
                var weapon = ne.GetWeaponByType(EWeapon.PrimaryWeapon);
                // No target search happens here, unlike EnemyAttackPrecondition; ammunition and
                // shot delay are the only gates.
                if (weapon != null && weapon.HasBullets && weapon.ShotDelay <= 0) {
                    return Planner.RangeAttackAIAction(ne);
                }

                return null;
            }
        }
    }
}
