/// <summary>
/// State object for EState.Stun. Create returns an instance only for the matching token, and Accept
/// dispatches to the visitor.
/// </summary>
public class StunState : BaseState
{
    protected StunState() : base(EState.Stun)
    {
    }

    public static StunState Create(int token)
    {
        if (token == CreationToken)
        {
            return new StunState();
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        visitor.Visit(this);
    }
}
