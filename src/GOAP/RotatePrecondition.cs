/*
 * Returns a rotate action when DirectionTarget.ShouldRotate, using the character's ActionAngle,
 * reports that the character must turn toward the target's current position; otherwise it returns
 * null.
 */
namespace GOAP
{
    /// <summary>
    /// Turn check precondition
    /// If character need turn to direction self.target then return turn action
    /// </summary>
    public class RotatePrecondition : BasePrecondition<RotatePrecondition>
    {
        private Character _character;
        private IPositionProvider _target;

        public static RotatePrecondition Instantiate(Character character, IPositionProvider target)
        {
            RotatePrecondition precondition = Allocate();
            precondition._character = character;
            precondition._target = target;
            return precondition;
        }

        protected override IAction NextActionInternal
        {
            get
            {
                float angle;
                UnityEngine.Vector3 direction;
                float time;
                // The angle, direction and time outputs are not used here. The target's position
                // is read on each evaluation, so a moving target is followed.
                if (DirectionTarget.ShouldRotate(_character, _target.Position, _character.ActionAngle, out angle , out direction, out time, true))
                {
                    return Planner.RotateToTargetAction(_character, _target, null, null, null);
                }
                return null;
            }
        }
    }
}
