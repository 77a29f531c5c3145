/// <summary>
/// A common action whose initialization takes no step and whose IsComplete is always true, so it
/// finishes on the first check.
/// </summary>
public class SetAllowEnterBuilding : GameAction
{
    public bool canEnter;

    public override GameActionType Actiontype
    {
        get { return GameActionType.Common; }
    }

    protected override void InitializeInternal()
    {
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
