/// <summary>
/// Состояние находится на ремонте
/// </summary>
public class UnderRepairState : BaseState
{
    protected UnderRepairState() : base(EState.UnderRepair) { }

    public static UnderRepairState Create(int token)
    {
        if (token == CreationToken)
        {
            return new UnderRepairState();
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        // Calling visitor.Visit(this) picks the UnderRepairState overload at compile time, so the
        // visitor handles this state type without any cast.
        visitor.Visit(this);
    }
}
