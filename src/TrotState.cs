/// <summary>
/// Состояние трота
/// </summary>
public class TrotState : BaseState
{
    /// <summary>
    /// The protected constructor fixes the ID to EState.Trot, so instances come only from Create or
    /// from subclasses.
    /// </summary>
    protected TrotState() : base(EState.Trot) { }

    public static TrotState Create(int token)
    {
        if (token == CreationToken)
        {
            return new TrotState();
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        visitor.Visit(this);
    }
}
