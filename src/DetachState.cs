/// <summary>
/// State tagged EState.Detach; Create yields null for any token except the one the factory set.
/// </summary>
public class DetachState : BaseState
{
	protected DetachState()
		:base(EState.Detach)
	{
	}

	public static DetachState Create(int token)
	{
		if (token == CreationToken)
			return new DetachState();
		
		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
