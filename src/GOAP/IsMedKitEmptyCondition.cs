/*
 * Critical condition satisfied when the character's MedkitHp has dropped to zero or below, reading
 * the current value on every check.
 */
namespace GOAP
{
    public class IsMedKitEmptyCondition : SmartObject<IsMedKitEmptyCondition>, ICondition
    {
        private Character _actor;

        public static IsMedKitEmptyCondition Instantiate(Character character)
        {
            var action = Allocate();
            action._actor = character;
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
                return _actor.MedkitHp <= 0;
            }
        }
    }
}
