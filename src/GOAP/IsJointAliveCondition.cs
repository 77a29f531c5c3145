/*
 * Critical condition on a carriage joint that is satisfied once the joint's ParentId equals -1,
 * reading the value on every check.
 */
namespace GOAP
{
    public class IsJointAliveCondition : SmartObject<IsJointAliveCondition>, ICondition
    {
        CarriageJoint _joint;

        public static IsJointAliveCondition Instantiate(CarriageJoint joint)
        {
            var c = Allocate();
            c._joint = joint;
            return c;
        }

        public bool IsCritical { get { return true; } }

        public bool IsSatisfied
        {
            get { return _joint.ParentId == -1; }
        }

    }
}
