/*
 * Critical condition satisfied as soon as the character's Behavior differs from its LastBehavior.
 * The two are compared on every read, so changing Behavior after instantiation is enough to
 * trigger it.
 */
namespace GOAP
{
    public class SwitchBehaviorCondition : SmartObject<SwitchBehaviorCondition>,ICondition
    {
        private Character _character;

        public static SwitchBehaviorCondition Instantiate(Character character)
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
                var isSatisfied = _character.Behavior != _character.LastBehavior;
                return isSatisfied;
            }
        }
    }
}
