/// <summary>
/// Clears isEnabled when no action list is assigned; otherwise initialization takes no further
/// step. IsComplete returns true on every check.
/// </summary>
public class LoadActionList : GameAction
{
    public ActionList actionList;

    public override GameActionType Actiontype
    {
        get { return GameActionType.Common; }
    }

    protected override void InitializeInternal()
    {
        if (actionList != null)
        {
        }
        else
        {
            isEnabled = false;
        }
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
