/*
 * Has a character heal a patient while the patient stays eligible. The first step always heals;
 * later steps heal only if the patient's primary state is UnderTreatment, or if the patient is an
 * enemy not in PrepareDeath. Otherwise Process returns dt untouched, which Run reads as finished.
 */
using UnityEngine;

namespace GOAP
{
    public class Heal : BaseAction<Heal>
    {
        private Character _patient;
        private bool _isHealingStarted;    // first heal processing was executed
        
        public static Heal Instantiate(Character character, Character patient,
            OnActionCompleteDelegate onComplete = null, OnActionCompleteDelegate onCancel = null)
        {
            Heal action = SmartObject<Heal>.Allocate();
            action.Init(character, onComplete, onCancel);
            action._patient = patient;
            // Reset here because an allocated instance may keep the flag from earlier use.
            action._isHealingStarted = false;
            return action;
        }

        protected override float Process(float dt)
        {
            // If healing is already started, check, that patient is still under the treatmet
            BaseState state = _isHealingStarted ? _patient.PrimaryState : BaseState.Factory.UnderTreatment;
            // Example: a non-enemy patient who has left UnderTreatment after the first step gets
            // the full dt returned, so the action completes without healing.
            if (BaseState.Factory.UnderTreatment == state ||
                (_patient.IsEnemy && BaseState.Factory.PrepareDeath != state))
            {
                dt = _character.Heal(dt, _patient);
            }
            _isHealingStarted = true;
            return dt;
        }

        public override string DebugContextInformation()
        {
            return base.DebugContextInformation() +
                   string.Format(" Healing ({0:F2}/{1:F2}) Name({2})", _patient.Hp, _patient.BaseHp, _patient.Name);
        }

        public override bool UpdatePath()
        {
            _character.Target = _patient.Position;
            _character.PathColor = Color.green;
            return true;
        }
    }
}
