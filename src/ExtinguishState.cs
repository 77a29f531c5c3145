/// <summary>
/// State tagged EState.Extinguish; Create builds it for the matching token and returns null for any
/// other.
/// </summary>
public class ExtinguishState : BaseState
{
	protected ExtinguishState()
		: base(EState.Extinguish)
	{
	}

	public static ExtinguishState Create(int token)
	{
		if (token == CreationToken)
			return new ExtinguishState();
		
		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
