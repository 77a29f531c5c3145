/// <summary>
/// Copies enableActionPause into the global Game.enableActionPause at initialization and completes
/// on the first check, acting as a one-shot switch.
/// </summary>
public class SetActionPauseState : GameAction
{
    public bool enableActionPause;

    public override GameActionType Actiontype
    {
        get { return GameActionType.Common; }
    }

    protected override void InitializeInternal()
    {
        Game.enableActionPause = enableActionPause;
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
