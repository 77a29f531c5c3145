/// <summary>
/// State object for EState.Regular. Create returns an instance only for the right token, and Accept
/// calls the Regular Visit overload.
/// </summary>
public class RegularState : BaseState
{
    protected RegularState() : base(EState.Regular)
    {
    }

    public static RegularState Create(int token)
    {
        if (token == CreationToken)
        {
            return new RegularState();
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        visitor.Visit(this);
    }
}
