/*
 * Sends an enemy on foot into a shelter at the mini-game waypoint closest to it. Its highest skill
 * must be melee, fixing or healing. The closest waypoint must exist, and its tactical point must
 * be of kind Shelter.
 */
using UnityEngine;

namespace GOAP {
    public class EnemyUseShelterPrecondition : BasePrecondition<EnemyUseShelterPrecondition> {
        private const float MaxDistanceToUseShelter = .5f;
        private Character _character;

        public static EnemyUseShelterPrecondition Instantiate(Character character) {
            var precondition = Allocate();
            precondition._character = character;
            precondition.Kind = EPreconditionKind.EnemyUseShelter;
            return precondition;
        }

        protected override IAction NextActionInternal {
            get {
                if (_character.IsRider || _character.IsConnectedToCarriage) {
                    return null;
                }
                var topSkill = _character.GetHighestSkillKind();
                if (topSkill != ESkillKind.Melee && topSkill != ESkillKind.Fix && topSkill != ESkillKind.Heal) {
                    return null;
                }

                var mini = _character.MiniGameData;
                var nodeIndex = mini.GetClosestNodeId();
                if (nodeIndex == -1) {
                    return null;
                }
                var graph = mini.MiniGameRequestable;
                var node = graph.GetWaypointNode(nodeIndex);
                if (node == null) {
                    return null;
                }
                var tp = node.TacticalPoint;
                if (tp == null || tp.Kind != ETacticalPointKind.Shelter) {
                    return null;
                }
                TacticalPointSlot slot = null; 
                // A character that already holds a slot skips the checks below and goes straight
                // to the shelter action.
                if (_character.SlotId == -1) {
                    // A character without a slot must be close to the waypoint, by squared
                    // distance against 0.5, or already have this shelter as its mini-game tactical
                    // point.
                    if (Vector3.SqrMagnitude(_character.Position - node.GetWorldPosition()) > MaxDistanceToUseShelter && _character.MiniGameData.TacticalPointId != tp.Id) {
                        return null;
                    }

                    // A shelter visited before is not used again, and a slot must be found for the
                    // character. The assignment inside the condition keeps the found slot for the
                    // action.
                    if (_character.HasVistedTactcialPoint(tp.Id) || (slot = tp.FindSlotForCharacter(_character, 3, false, false)) == null) {
                        return null;
                    }
                    
                }

                return Planner.UseShelterAction(_character, slot);
            }
        }
    }
}
