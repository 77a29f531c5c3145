/// <summary>
/// State object for EState.Sit. Create returns null for any other token, and Accept selects the
/// visitor's SitState overload.
/// </summary>
public class SitState : BaseState
{
    protected SitState() : base(EState.Sit)
    {
    }

    public static SitState Create(int token)
    {
        if (token == CreationToken)
        {
            return new SitState();
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        visitor.Visit(this);
    }
}
