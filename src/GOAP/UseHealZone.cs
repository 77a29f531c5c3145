/*
 * Keeps a character in a heal zone and heals it once per zone cooldown. Instantiate registers a
 * cancel callback that sets the patient's PrimaryState back to None. Process adds each step to the
 * character's HealingTime, a value held on the character rather than on the action.
 */
namespace GOAP
{
    public class UseHealZone : BaseAction<UseHealZone>
    {
        private HealZone _healZone;

        public static UseHealZone Instantiate(Character patient, HealZone healZone, OnActionCompleteDelegate onComplete = null)
        {
            var action = Allocate();

            action.Init(patient, onComplete, delegate(Character p)
            {
                patient.PrimaryState = BaseState.Factory.None;
            });
            action._healZone = healZone;

            return action;
        }

        override protected float Process(float dt)
        {
            _character.HealingTime += dt;

            // Time past the cooldown carries over: with a 1.0 cooldown, HealingTime 0.7 and dt 0.5
            // makes 1.2, so one heal runs and 0.2 is kept.
            if (_character.HealingTime >= _healZone.HealingCooldown)
            {
                dt = _healZone.Heal(dt, _character);
                _character.HealingTime -= _healZone.HealingCooldown;
                return dt;
            }
            else
            {
                // Between heals the whole step is consumed, with 0 returned and the character
                // marked as under treatment.
                _character.PrimaryState = BaseState.Factory.UnderTreatment;
            }

            return 0.0f;
        }

        override public string DebugContextInformation()
        {
            return base.DebugContextInformation() + string.Format("Healing ({0:F2}/{1:F2})", _character.Hp, _character.BaseHp);
        }
    }
}
