/// <summary>
/// Поворот состояния
/// </summary>
public class TurnState : BaseState
{
    protected TurnState() : base(EState.Turn) { }

    public static TurnState Create(int token)
    {
        // A token other than CreationToken returns null instead of throwing, so a wrong token
        // shows up later as a null state.
        if (token == CreationToken)
        {
            return new TurnState();
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        visitor.Visit(this);
    }
}
