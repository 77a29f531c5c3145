/// <summary>
/// State tagged EState.LoadCoal; Create builds an instance for the matching token and returns null
/// otherwise.
/// </summary>
public class LoadCoalState : BaseState
{
	protected LoadCoalState()
		: base(EState.LoadCoal)
	{
	}
	
	public static LoadCoalState Create(int token)
	{
		if (token == CreationToken)
			return new LoadCoalState();
		
		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
