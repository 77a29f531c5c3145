/*
 * Switches a character to a given behavior once a caller-supplied condition, evaluated on the
 * character's ParentId, returns true.
 */
using System;

namespace GOAP
{
    /// <summary>
    /// Precondition that take flag if switching behavior is possible
    /// </summary>
    public class SwitchBehaviorPrecondition : BasePrecondition<SwitchBehaviorPrecondition>
    {
        private Character _character;
        private ECharacterBehavior _newBehavior;
        private Func<int, bool> _switchCondition;

        public static SwitchBehaviorPrecondition Instantiate(
            Character character,
            Func<int, bool> switchCondition,
            ECharacterBehavior newBehavior)
        {
            SwitchBehaviorPrecondition precondition = Allocate();
            precondition._character = character;
            precondition._newBehavior = newBehavior;
            precondition._switchCondition = switchCondition;
            return precondition;
        }

        protected override IAction NextActionInternal
        {
            get
            {
                // The condition runs first on every evaluation. Once the character already has the
                // new behavior the result is null, so a switch is produced only while the two
                // behaviors differ.
                if (_switchCondition.Invoke(_character.ParentId) && _character.Behavior != _newBehavior)
                {
                    return SwitchBehaviorAction.Instantiate(_character, _newBehavior, null);
                }
                return null;
            }
        }
    }
}
