/*
 * Non-critical condition that asks the carriage for the nearest empty cell for the character
 * around the given cell, passing 3 and false. It is satisfied only when none is found, and the
 * search runs again on every read.
 */
namespace GOAP
{
    public class TargetIsUnreachable : SmartObject<TargetIsUnreachable>, ICondition
    {
        private Character _character;
        private Carriage _carriage;
        private Cell _cell;

        public static TargetIsUnreachable Instantiate(Character character, Carriage carriage, Cell cell)
        {
            var action = Allocate();
            action._character = character;
            action._cell = cell;
            action._carriage = carriage;
            return action;
        }

        public bool IsCritical
        {
            get { return false; }
        }

        public bool IsSatisfied
        {
            get
            {
                var cell = _carriage.GetNearestEmptyCell(_character, _cell, 3, false);
                return cell == null;
            }
        }
    }
}
