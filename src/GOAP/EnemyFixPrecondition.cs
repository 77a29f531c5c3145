/*
 * Chooses a repair target for an enemy. A remembered target in TargetId is repaired again if it is
 * still alive, damaged, not removed and the kit has HP, and one that no longer resolves clears
 * TargetId. Otherwise the weakest point is repaired, unless there is none, it already meets the
 * fix skill's MaxFixHpCoefficient, or the repair kit is empty.
 */
namespace GOAP {
    public class EnemyFixPrecondition : BasePrecondition<EnemyFixPrecondition> {
        private Character _character;

        public static EnemyFixPrecondition Instantiate(Character character) {
            var precondition = Allocate();
            precondition._character = character;
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                if (_character.TargetId != -1) {
                    var target = Singleton<TacticalPointManager>.instance.GetAliveTacticalPointById(_character.TargetId);
                    if (target == null) {
                        _character.TargetId = -1;
                    }
                    else if (target != null && _character.RepairKitHp > 0 && target.RelativeHp < 1 && !target.IsRemoved) {
                        return Planner.EnemyFixAction(_character, target);
                    }
                }

                var tp = Singleton<TacticalPointManager>.instance.GetWeekestPoint(_character);
                if (tp == null || tp.RelativeHp >= _character.FixSkill.MaxFixHpCoefficient || _character.RepairKitHp <= 0) {
                    // Giving up also releases the remembered point by resetting its EngineerId to
                    // -1 before TargetId is cleared.
                    if (_character.TargetId != -1) {
                        tp = Singleton<TacticalPointManager>.instance.GetById(_character.TargetId);
                        tp.EngineerId = -1;
                    }
                    _character.TargetId = -1;
                    return null;
                }

                return Planner.EnemyFixAction(_character, tp);
            }
        }
    }
}
