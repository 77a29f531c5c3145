/// <summary>
/// Состояние находится на лечении
/// </summary>
public class UnderTreatmentState : BaseState
{
    protected UnderTreatmentState() : base(EState.UnderTreatment) { }

    public static UnderTreatmentState Create(int token)
    {
        // Each call with a matching CreationToken builds a new UnderTreatmentState. With any other
        // token the method returns null and does not throw.
        if (token == CreationToken)
        {
            return new UnderTreatmentState();
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        visitor.Visit(this);
    }
}
