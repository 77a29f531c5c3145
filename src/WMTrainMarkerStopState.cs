/// <summary>
/// Состояние остановки поезда
/// </summary>
public class WMTrainMarkerStopState : BaseState
{
    protected WMTrainMarkerStopState() : base(EState.TrainMarkerStop) { }

    public static WMTrainMarkerStopState Create(int token)
    {
        // A new stop state is created only when the token equals CreationToken; otherwise callers
        // receive null and must handle it.
        if (token == CreationToken)
        {
            return new WMTrainMarkerStopState();
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        visitor.Visit(this);
    }
}
