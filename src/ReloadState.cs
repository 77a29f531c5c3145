/// <summary>
/// State object for EState.Reload. Create yields null unless the token equals CreationToken, and
/// Accept calls visitor.Visit(this).
/// </summary>
public class ReloadState : BaseState
{
    protected ReloadState() : base(EState.Reload)
    {
    }

    public static ReloadState Create(int token)
    {
        if (token == CreationToken)
        {
            return new ReloadState();
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        visitor.Visit(this);
    }
}
