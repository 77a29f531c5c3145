/// <summary>
/// Состояние свист
/// </summary>
public class WhistleState : BaseState
{
    protected WhistleState() : base(EState.Whistle) { }

    public static WhistleState Create(int token)
    {
        // A new WhistleState is made only for a matching CreationToken; any other token returns
        // null, which callers must check.
        if (token == CreationToken)
        {
            return new WhistleState();
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        visitor.Visit(this);
    }
}
