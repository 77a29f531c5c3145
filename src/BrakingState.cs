/// <summary>
/// State tagged EState.Braking; Create yields an instance for the matching token and null for any
/// other.
/// </summary>
public class BrakingState : BaseState
{
	protected BrakingState()
		:base(EState.Braking)
	{
	}
	
	public static BrakingState Create(int token)
	{
		if (token == CreationToken)
			return new BrakingState();
		
		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
