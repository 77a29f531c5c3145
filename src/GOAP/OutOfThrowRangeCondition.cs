/*
 * Non-critical condition comparing the character's distance to a target with the throwable's
 * reach. It takes the top speed for the throwable's MaxDistance, then turns that into a reach
 * using the magnitude of the target's Direction. It is satisfied only when the target is strictly
 * farther away; equal distance counts as in range.
 */
namespace GOAP
{
    public class OutOfThrowRangeCondition : SmartObject<OutOfThrowRangeCondition>, ICondition
    {
        private Character _character;
        private IThrowable _throwable;
        private ICoursable _target;

        public static OutOfThrowRangeCondition Instantiate(Character character, IThrowable throwable, ICoursable target)
        {
            var action = Allocate();
            action._character = character;
            action._throwable = throwable;
            action._target = target;
            return action;
        }

        public bool IsCritical { get { return false; } }

        public bool IsSatisfied
        {
            get
            {
                var maxSpeed = MathHelper.GetMaxSpeedForDistance(_throwable.MaxDistance);
                var maxDistance = MathHelper.GetMaxThrowDistance(maxSpeed, _target.Direction.magnitude);
                var distanceTo = _character.DistanceTo(_target);
                return maxDistance < distanceTo;
            }
        }

    }
}
