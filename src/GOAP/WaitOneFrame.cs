/*
 * Delays a character by one Process call: the first call consumes the step and returns 0, and
 * every later call returns the full dt.
 */
namespace GOAP
{
    class WaitOneFrame : BaseAction<WaitOneFrame>
    {
        private bool _isDone;

        public static WaitOneFrame Instantiate(Character character)
        {
            var action = Allocate();
            action.Init(character);
            // Cleared here because Instantiate is the only place that sets it before the first
            // Process.
            action._isDone = false;
            return action;
        }

        override protected float Process(float dt)
        {
            if (!_isDone)
            {
                _isDone = true;
                return 0.0f;
            }
            else
            {
                return dt;
            }
        }
    }
}
