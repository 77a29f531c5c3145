/// <summary>
/// State tagged EState.CarriageStop; Create yields an instance for the matching token and null for
/// any other.
/// </summary>
public class CarriageStopState : BaseState
{
	protected CarriageStopState()
		: base(EState.CarriageStop)
	{
	}
	
	public static CarriageStopState Create(int token)
	{
		if (token == CreationToken)
			return new CarriageStopState();
		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
