/*
 * Non-critical condition satisfied when the carriage reports no empty cell for the character
 * around the given cell. It calls HasEmptyCell with 1 as the last argument on every check, so
 * cells being filled later flip it without a new instance.
 */
namespace GOAP
{
    public class NoEmptyCellCondition : SmartObject<NoEmptyCellCondition>,ICondition
    {
        private Character _character;
        private Carriage _carriage;
        private Cell _cell;

        public static NoEmptyCellCondition Instantiate(Character character, Carriage carriage, Cell cell)
        {
            var action = Allocate();
            action._character = character;
            action._carriage = carriage;
            action._cell = cell;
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
                var isSatisfied = !_carriage.HasEmptyCell(_character, _cell, 1);
                return isSatisfied;
            }
        }
    }
}
