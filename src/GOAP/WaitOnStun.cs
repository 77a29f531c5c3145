/*
 * Holds a character in its stun by passing each step to Character.Stun, and on completion resets
 * PrimaryState to None before the base completion runs.
 */
namespace GOAP
{
    class WaitOnStun : BaseAction<WaitOnStun>
    {
        public static WaitOnStun Instantiate(Character character, OnActionCompleteDelegate onComplete = null)
        {
            var action = Allocate();
            action.Init(character, onComplete);
            return action;
        }

        override protected float Process(float dt)
        {
            return _character.Stun(dt);
        }

        override protected void OnComplete()
        {
            _character.PrimaryState = BaseState.Factory.None;
            base.OnComplete();
        }
    }
}
