/*
 * Holds a character in its tactical slot until ShelterUsageTime has passed, then detaches it.
 */
using UnityEngine;

namespace GOAP
{
    /**
         * Waits devoted time and detach character from slot after that, releasing it
         */
    class ReleaseSlot : BaseAction<ReleaseSlot>
    {
        public static ReleaseSlot Instantiate(Character character, OnActionCompleteDelegate onComplete)
        {
            ReleaseSlot action = SmartObject<ReleaseSlot>.Allocate();
            action.Init(character, onComplete);
            return action;
        }

        protected override float Process(float dt)
        {
            float currentTime = GameTime.time.Time;
            if (_character.ShelterUsageTime < currentTime)
            {
                TacticalPointSlot.DetachFromSlot(_character);
                // Returns the time past the deadline, capped at dt: a deadline of 10.0, a current
                // time of 10.3 and a dt of 0.5 give 0.3.
                return Mathf.Min(dt, currentTime - _character.ShelterUsageTime);
            }
            // Returning 0 keeps the action running until the deadline passes.
            return 0;
        }
    }
}
