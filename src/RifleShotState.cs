/// <summary>
/// State object for EState.RifleShot. Instances come only from Create with the matching token, and
/// Accept double-dispatches to the RifleShotState Visit overload.
/// </summary>
public class RifleShotState : BaseState
{
    protected RifleShotState() : base(EState.RifleShot)
    {

    }

    public static RifleShotState Create(int token)
    {
        if (token == CreationToken)
        {
            return new RifleShotState();
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        visitor.Visit(this);
    }
}
