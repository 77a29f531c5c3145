/// <summary>
/// Pauses the game when initialized and reports completion on every check, so it ends immediately
/// after pausing.
/// </summary>
public class PauseGameAction : GameAction
{
    public override GameActionType Actiontype
    {
        get { return GameActionType.Common; }
    }

    protected override void InitializeInternal()
    {
        Game.Pause();
    }

    public override bool IsComplete
    {
        get
        {
            return true;
        }
    }

    public override void UpdateAction(float dt)
    {

    }
}
