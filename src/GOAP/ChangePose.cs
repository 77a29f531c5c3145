/*
 * Sets a character's pose in one step. Process applies the pose immediately and returns 0, which
 * Run treats as still running, so the step that changes the pose does not trigger OnComplete.
 */
using UnityEngine;

namespace GOAP
{
    public class ChangePose : BaseAction<ChangePose>
    {
        private ETacticalPointSlotPose _pose;

        public static ChangePose Instantiate(Character character, ETacticalPointSlotPose pose,
            OnActionCompleteDelegate onComplete = null)
        {
            ChangePose action = SmartObject<ChangePose>.Allocate();
            action.Init(character, onComplete);
            action._pose = pose;
            return action;
        }

        protected override float Process(float dt)
        {
            _character.Pose = _pose;
            return 0;
        }

        public override string DebugContextInformation()
        {
            return base.DebugContextInformation() + string.Format("Pose({0})", _pose);
        }
        
        public override bool UpdatePath()
        {
            // Returns true without touching Target or PathColor.
            return true;
        }
    }
}
