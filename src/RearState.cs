/// <summary>
/// State object for EState.Rear, created only through Create with the matching token and sent to
/// visitors via Accept.
/// </summary>
public class RearState : BaseState
{
    protected RearState() : base(EState.Rear)
    {
    }

    public static RearState Create(int token)
    {
        if (token == CreationToken)
        {
            return new RearState();
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        visitor.Visit(this);
    }
}
