/// <summary>
/// State object for EState.Stand. It is built only via Create with the correct token, and Accept
/// hands it to visitor.Visit.
/// </summary>
public class StandState : BaseState
{
    protected StandState() : base(EState.Stand)
    {
    }

    public static StandState Create(int token)
    {
        if (token == CreationToken)
        {
            return new StandState();
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        visitor.Visit(this);
    }
}
