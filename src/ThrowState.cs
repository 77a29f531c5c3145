/// <summary>
/// Состояние броска
/// </summary>
public class ThrowState : BaseState
{
    protected ThrowState() : base(EState.Throw) { }

    /// <summary>
    /// Gives a new ThrowState only when the token matches CreationToken. Any other token returns
    /// null, so callers must check the result.
    /// </summary>
    public static ThrowState Create(int token)
    {
        if (token == CreationToken)
        {
            return new ThrowState();
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        visitor.Visit(this);
    }
}
