/*
 * A GOAP action in which one character heals another, with instances drawn from the SmartObject
 * pool rather than built directly.
 */
using UnityEngine;

namespace GOAP
{
    public class AbilityInstantHeal : BaseAction<AbilityInstantHeal>
    {
        private Character _patient;
        
        public AbilityInstantHeal()
        {
        }

        /// <summary>
        /// Use this factory rather than the constructor, so the pooled instance gets its character,
        /// callback and patient.
        /// </summary>
        public static AbilityInstantHeal Instantiate(Character character,
            Character patient,
            OnActionCompleteDelegate onComplete = null)
        {
            AbilityInstantHeal a = SmartObject<AbilityInstantHeal>.Allocate();
            a.Init(character, onComplete);
            a._patient = patient;
            return a;
        }
        
        protected override float Process(float dt)
        {
            // The heal amount comes from the acting character's heal skill. InstantHeal's result
            // is returned as this step's result.
            return _character.InstantHeal(dt, _patient, _character.HealSkill.SkillAbility.AbilityInstantRestoreHPAmount);
        }
        
        public override string DebugContextInformation()
        {
            return base.DebugContextInformation() + $"Patient_HP({_patient.Hp:F2})";
        }
        
        public override bool UpdatePath()
        {
            // Each path update retargets the patient's current position and draws the path in red.
            _character.Target = _patient.Position;
            _character.PathColor = Color.red;
            return true;
        }
    }
}
