/// <summary>
/// State tagged EState.CollectCoal; Create checks the factory token and returns null when it does
/// not match.
/// </summary>
public class CollectCoalState : BaseState
{
	protected CollectCoalState()
		: base(EState.CollectCoal)
	{
	}
	
	public static CollectCoalState Create(int token)
	{
		if (token == CreationToken)
			return new CollectCoalState();
		
		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
