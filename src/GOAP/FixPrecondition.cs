/*
 * Returns a fix action for the nearest fix point in the character's carriage, and only when every
 * check passes. FixManager must count at least one point for the carriage, and the character must
 * have repair kit HP. Its fix skill must accept the point, and the point must be Enabled or
 * UnderRepair. There must also be a free cell within diameter 1 of the point. Any failed check
 * yields null.
 */
namespace GOAP
{
    /// <summary>
    /// Checks if should switch character behavior to Fix
    /// </summary>
    public class FixPrecondition : BasePrecondition<FixPrecondition>
    {
        private Character _character;

        public static FixPrecondition 	Instantiate	(Character character)
        {
            var precondition = SmartObject<FixPrecondition>.Allocate();
            precondition._character = character;

            return precondition;
        }
		
        protected override IAction NextActionInternal 
        {
            get 
            {
                bool fireExists = Singleton<FixManager>.instance.GetCountForParent(_character.ParentId) > 0;
                if (fireExists)
                {
                    var carriage = Singleton<CarriageManager>.instance.GetById(_character.ParentId);
                    FixPoint nearestFixPoint;
                    // The nearest point is looked up from the carriage grid and the character's
                    // current position.
                    nearestFixPoint = Singleton<FixManager>.instance.GetNearestInCarriage(carriage.Grid, _character.Position);

                    if (_character.RepairKitHp > 0 &&  nearestFixPoint != null && 
                        _character.FixSkill.CanFix(nearestFixPoint))
                    {
                        if (nearestFixPoint.PrimaryState == BaseState.Factory.Enabled || nearestFixPoint.PrimaryState == BaseState.Factory.UnderRepair)
                        {
                            var cell = carriage.GetCellForPos(nearestFixPoint.Position);
                            // Diameter 1 is searched around the fix point's cell. If no cell there
                            // is empty for this character, nothing is planned.
                            bool free = carriage.HasEmptyCell(_character, cell, 1);
                            if (free) return Planner.FixAction(_character, carriage, nearestFixPoint);
                        }
                    }
                }
                return null; 
            }
        }
    }
}
