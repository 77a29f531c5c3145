/*
 * Produces a fix action for a character when its parent carriage has pending fixes and a usable
 * fix point is within reach. The carriage is looked up by the character's ParentId, and the
 * nearest fix point in its grid is chosen. Checks on the repair kit, carriage hit points, distance
 * and fix point state must all pass. The returned Fix also carries a rotate precondition aimed at
 * the fix point.
 */
namespace GOAP
{
    /// <summary>
    /// Fix precondition action urgent need
    /// </summary>
    public class OnHoldFixPrecondition : BasePrecondition<OnHoldFixPrecondition>
    {
        private Character _character;

        public static OnHoldFixPrecondition Instantiate(Character character)
        {
            OnHoldFixPrecondition holdFixPrecondition = Allocate();
            holdFixPrecondition._character = character;
            holdFixPrecondition.Kind = EPreconditionKind.AllyOnHoldFixPrecondition;
            return holdFixPrecondition;
        }

        protected override IAction NextActionInternal
        {
            get
            {
                // A zero count for the parent carriage returns null before any carriage or fix
                // point lookup.
                bool needFix = Singleton<FixManager>.instance.GetCountForParent(_character.ParentId) > 0;
                if (needFix)
                {
                    Carriage carriage = Singleton<CarriageManager>.instance.GetById(_character.ParentId);
                    FixPoint fixPoint = Singleton<FixManager>.instance.GetNearestInCarriage(carriage.Grid, _character.Position, false);
                    if (fixPoint != null)
                    {
                        //if carriage.Hp > character.FixSkill.MaxFixHpCoefficient * carriage.BaseHp it's not good to fix a carriage
                        //smart obj precondition has no character context to adjust this value
                        bool standingNearFixPoint =
                            fixPoint.Hp > 0f &&
                            _character.RepairKitBaseHp > 0f &&
                            _character.RepairKitHp > 0f &&
                            carriage.Hp <= _character.FixSkill.MaxFixHpCoefficient * carriage.BaseHp &&
                            _character.DistanceTo(fixPoint) <= SpecialModifiersCharacter.Context.minResponseDistance;

                        // E.g. with MaxFixHpCoefficient 0.5 and BaseHp 200, a carriage at 120 hp
                        // fails the check above and one at 100 passes. The fix point must also be
                        // Enabled or UnderRepair.
                        if (standingNearFixPoint &&
                            (fixPoint.PrimaryState == BaseState.Factory.Enabled || fixPoint.PrimaryState == BaseState.Factory.UnderRepair))
                        {
                            Fix fix = Fix.Instantiate(_character, fixPoint, null, null);
                            fix.EnqueuePrecondition(RotatePrecondition.Instantiate(_character, fixPoint));
                            return fix;
                        }
                    }
                }
                return null;
            }
        }

    }
}
