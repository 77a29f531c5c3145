/// <summary>
/// State tagged EState.CarriageRoll; Create returns null for any token other than the one the
/// factory set.
/// </summary>
public class CarriageRollState : BaseState
{
	protected CarriageRollState()
		: base(EState.CarriageRoll)
	{
	}
	
	public static CarriageRollState Create(int token)
	{
		if (token == CreationToken)
			return new CarriageRollState();
		
		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
