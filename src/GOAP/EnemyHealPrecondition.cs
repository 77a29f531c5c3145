/*
 * Chooses a patient for an enemy medic. A remembered patient in TargetId is healed while below
 * full health and the medkit has HP. Otherwise the weakest patient is picked, but only when it is
 * hurt, assigned to a tactical point and the medkit is not empty.
 */
namespace GOAP {
    public class EnemyHealPrecondition : BasePrecondition<EnemyHealPrecondition> {
        private Character _character;

        public static EnemyHealPrecondition Instantiate(Character character) {
            var precondition = Allocate();
            precondition._character = character;
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                if (_character.TargetId != -1) {
                    var target = Singleton<CharacterManager>.instance.GetById(_character.TargetId);
                    if (target.RelativeHp < 1 && _character.MedkitHp > 0) {
                        return Planner.EnemyHealAction(_character, target);
                    }
                }

                var weekestDude = Singleton<CharacterManager>.instance.GetWeekestPatient(_character);
                if (weekestDude == null || weekestDude.RelativeHp >= 1 || weekestDude.TacticalPointId == -1 || _character.MedkitHp <= 0) {
                    // When no patient qualifies, the remembered patient's DoctorId is reset and
                    // TargetId is set to -1, so the next evaluation starts from the
                    // weakest-patient search.
                    if (_character.TargetId != -1) {
                        weekestDude = Singleton<CharacterManager>.instance.GetById(_character.TargetId);
                        weekestDude.DoctorId = -1;
                    }
                    _character.TargetId = -1;
                    return null;
                }

                return Planner.EnemyHealAction(_character, weekestDude);
            }
        }
    }
}
