/// <summary>
/// State object for EState.ReloadMedkit. Its protected constructor forces creation through the
/// token-checked Create, and Accept dispatches to the visitor.
/// </summary>
public class ReloadMedkitState : BaseState
{
    protected ReloadMedkitState() : base(EState.ReloadMedkit)
    {
    }

    public static ReloadMedkitState Create(int token)
    {
        if (token == CreationToken)
        {
            return new ReloadMedkitState();
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        visitor.Visit(this);
    }
}
