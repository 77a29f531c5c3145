/// <summary>
/// State tagged EState.PrepareMelee; Create builds an instance only for the factory token, else
/// returns null.
/// </summary>
public class PrepareMeleeState : BaseState
{
	protected PrepareMeleeState()
		:base(EState.PrepareMelee)
	{
	}
	
	public static PrepareMeleeState Create(int token)
	{
		if (token == CreationToken)
			return new PrepareMeleeState();
		
		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
