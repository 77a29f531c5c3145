/// <summary>
/// State tagged EState.ChangeCarriage; Create returns an instance only for the factory token, and
/// Accept visits it directly.
/// </summary>
public class ChangeCarriageState : BaseState
{
	protected ChangeCarriageState()
		: base(EState.ChangeCarriage)
	{
	}
	
	public static ChangeCarriageState Create(int token)
	{
		if (token == CreationToken)
			return new ChangeCarriageState();
		
		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
