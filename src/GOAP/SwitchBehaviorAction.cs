/*
 * Changes a character's behavior to the given ECharacterBehavior by stepping
 * Character.SwitchBehavior. That call receives the new behavior and dt and returns the leftover
 * time that ends the action.
 */
namespace GOAP
{
    public class SwitchBehaviorAction : BaseAction<SwitchBehaviorAction>
    {
        private ECharacterBehavior _newBehavior;

        public static SwitchBehaviorAction Instantiate(Character character, ECharacterBehavior newBehavior,
            OnActionCompleteDelegate onComplete = null)
        {
            SwitchBehaviorAction action = SmartObject<SwitchBehaviorAction>.Allocate();
            action.Init(character, onComplete);
            action._newBehavior = newBehavior;
            return action;
        }

        protected override float Process(float dt)
        {
            return _character.SwitchBehavior(_newBehavior, dt);
        }

        public override string DebugContextInformation()
        {
            // The character name is joined into the format string itself, followed by LastBehavior
            // and the requested behavior.
            return base.DebugContextInformation() +
                   string.Format(_character.Name + " switched behavior from ({0}) to ({1})",
                       _character.LastBehavior, _newBehavior);
        }
    }
}
