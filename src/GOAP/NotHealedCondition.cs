/*
 * Critical condition that stays satisfied while the character's PrimaryState is anything other
 * than BaseState.Factory.UnderTreatment. It turns false only while that state is current.
 */
namespace GOAP
{
    public class NotHealedCondition : SmartObject<NotHealedCondition>, ICondition
    {
        private Character _character;

        public static NotHealedCondition Instantiate(Character character)
        {
            var action = Allocate();
            action._character = character;
            return action;
        }

        public bool IsCritical
        {
            get { return true; }
        }

        public bool IsSatisfied
        {
            get
            {
                var result = _character.PrimaryState != BaseState.Factory.UnderTreatment;
                return result;
            }
        }


    }
}
