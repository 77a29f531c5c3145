/*
 * Has a character work on detaching a carriage joint: each step calls Character.Detach with the
 * joint, and the path is drawn red toward the joint. The debug text shows the joint's
 * DetachDuration.
 */
using UnityEngine;

namespace GOAP
{
    public class Detach : BaseAction<Detach>
    {
        private CarriageJoint _joint;

        public static Detach Instantiate(Character character, CarriageJoint joint,
            OnActionCompleteDelegate onComplete = null)
        {
            Detach action = SmartObject<Detach>.Allocate();
            action.Init(character, onComplete);
            action._joint = joint;
            return action;
        }

        protected override float Process(float dt)
        {
            // The argument order here is joint then dt, unlike most of the character calls.
            return _character.Detach(_joint, dt);
        }

        public override string DebugContextInformation()
        {
            return base.DebugContextInformation() + string.Format("Detach_duration({0:F2})", _joint.DetachDuration);
        }

        public override bool UpdatePath()
        {
            _character.Target = _joint.Position;
            _character.PathColor = Color.red;
            return true;
        }
    }
}
