/// <summary>
/// Состояние перемещения поезда
/// </summary>
public class WMTrainMarkerMoveState : BaseState
{
    /// <summary>
    /// The ID is EState.TrainMarkerMove, which does not match the class name, so code that compares
    /// StateID values must use that enum member.
    /// </summary>
    protected WMTrainMarkerMoveState() : base(EState.TrainMarkerMove) { }

    public static WMTrainMarkerMoveState Create(int token)
    {
        if (token == CreationToken)
        {
            return new WMTrainMarkerMoveState();
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        visitor.Visit(this);
    }
}
