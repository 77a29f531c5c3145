/*
 * Sends a character to load coal into the user train's locomotive firebox when the engine is not
 * braking and coal transfer is enabled. The engine is read from Train.userTrain at Instantiate, so
 * a user train must exist at that point.
 */
namespace GOAP
{
    /// <summary>
    /// Load to fire box precondition
    /// </summary>
    public class TenderSupportPrecondition : BasePrecondition<TenderSupportPrecondition>
    {
        private TrainEngine _engine;
        private Character _character;

        public static TenderSupportPrecondition Instantiate(Character character)
        {
            TenderSupportPrecondition holdFixPrecondition = Allocate();
            holdFixPrecondition._character = character;
            holdFixPrecondition._engine = Train.userTrain.Locomotive.Engine;
            return holdFixPrecondition;
        }

        protected override IAction NextActionInternal
        {
            get
            {
                if (!_engine.IsBraking && _engine.EnableCoalTransfer)
                {
                    Carriage target = Train.userTrain.Locomotive;
                    if (target != null)
                    {
                        // An empty cell for the character is preferred and any slot cell is the
                        // fallback; with neither, no action is produced.
                        Cell cell = target.Engine.GetEmptyCellForCharacter(_character);
                        if (cell == null)
                        {
                            cell = target.Engine.GetAnySlotCellForCharacter(_character);
                        }
                        // The action is also withheld while the character's AcceptToLoad flag is
                        // set.
                        if (cell != null && !_character.AcceptToLoad)
                        {
                            // prepare to go load coal
                            return Planner.LoadToFirebox(_character, target, cell, null);
                        }
                    }
                }
                return null;
            }
        }
    }
}
