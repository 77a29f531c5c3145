/*
 * Has a character work on a carriage joint through Character.JointFix, drawing a green path to the
 * joint; its shape mirrors Detach.
 */
using UnityEngine;

namespace GOAP
{
    public class JointRepair : BaseAction<JointRepair>
    {
        private CarriageJoint _joint;

        public static JointRepair Instantiate(Character character, CarriageJoint joint,
            OnActionCompleteDelegate onComplete = null)
        {
            JointRepair action = SmartObject<JointRepair>.Allocate();
            action.Init(character, onComplete);
            action._joint = joint;
            return action;
        }

        protected override float Process(float dt)
        {
            // The argument order is joint then dt, the same as Detach.
            return _character.JointFix(_joint, dt);
        }

        public override string DebugContextInformation()
        {
            // The joint's DetachDuration is what gets printed as the recovery duration.
            return base.DebugContextInformation() +
                   string.Format("Recover_duration({0:F2})", _joint.DetachDuration);
        }

        public override bool UpdatePath()
        {
            _character.Target = _joint.Position;
            _character.PathColor = Color.green;
            return true;
        }
    }
}
