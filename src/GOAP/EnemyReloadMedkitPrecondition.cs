/*
 * Sends an enemy to refill its medkit at a tactical point of the given kind, provided one is
 * available to it. A Forge requires a damaged weakest point and a Hospital requires a hurt weakest
 * patient; other kinds skip that demand check.
 */
namespace GOAP {
    public class EnemyReloadMedkitPrecondition : BasePrecondition<EnemyReloadMedkitPrecondition> {
        private Character _character;
        private ETacticalPointKind _tacticalPointKind;

        public static EnemyReloadMedkitPrecondition Instantiate(Character character, ETacticalPointKind tacticalPointKind) {
            var precondition = Allocate();
            precondition._character = character;
            precondition._tacticalPointKind = tacticalPointKind;
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                // percent is the medkit's remaining HP relative to its base HP.
                var percent = _character.MedkitHp / _character.MedkitBaseHp;
                if (!Singleton<TacticalPointManager>.instance.AnyAvailableForCharacter(_character, _tacticalPointKind)) {
                    return null;
                }
                switch (_tacticalPointKind) {
                    case ETacticalPointKind.Forge:
                        var tp = Singleton<TacticalPointManager>.instance.GetWeekestPoint(_character);
                        if (tp == null || tp.RelativeHp >= 1) {
                            return null;
                        }
                        break;
                    case ETacticalPointKind.Hospital:
                        var weekestDude = Singleton<CharacterManager>.instance.GetWeekestPatient(_character);
                        if (weekestDude == null || weekestDude.RelativeHp >= 1) {
                            return null;
                        }
                        break;
                }

                // A reload is requested when the share is at or below the configured minimum, or
                // when it is below full and the character is already attached to a point of this
                // kind. For example, with a minimum of 0.3, a share of 0.5 reloads only while
                // attached.
                if (percent <= BaseSpecialModifiers<SpecialModifiersCharacter, SpecialModifiersCharacterContextHolder, SpecialModifiersCharacterContext>.Context.minMedkitToReload || (percent < 1 && Singleton<TacticalPointManager>.instance.IsAttachedToTacticalPointOfKind(_character, _tacticalPointKind) != null)) {
                    return Planner.ReloadMedkitAction(_character, _tacticalPointKind);
                }

                return null;
            }
        }
    }
}
