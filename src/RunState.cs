/// <summary>
/// State object for EState.Run. Create checks the token against CreationToken, and Accept sends
/// this instance to the visitor.
/// </summary>
public class RunState : BaseState
{
    protected RunState() : base(EState.Run)
    {
    }

    public static RunState Create(int token)
    {
        if (token == CreationToken)
        {
            return new RunState();
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        visitor.Visit(this);
    }
}
