/// <summary>
/// Состояние ходьбы
/// </summary>
public class WalkState : BaseState
{
    /// <summary>
    /// Passes the given state to BaseState as a nested state; the plain constructor below passes
    /// none.
    /// </summary>
    protected WalkState(BaseState nestedState) : base(EState.Walk, nestedState) { }

    protected WalkState() : base(EState.Walk) { }

    public static WalkState Create(int token)
    {
        if (token == CreationToken)
        {
            return new WalkState();
        }

        return null;
    }

    /// <summary>
    /// Works like the one-argument Create but wraps nestedState. A wrong token still returns null,
    /// and nestedState is then not used.
    /// </summary>
    public static WalkState Create(int token, BaseState nestedState)
    {
        if (token == CreationToken)
        {
            return new WalkState(nestedState);
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        // This state is visited before base.Accept, which is the reverse of WalkAndShootSate's
        // order.
        visitor.Visit(this);
        base.Accept(visitor);
    }
}
