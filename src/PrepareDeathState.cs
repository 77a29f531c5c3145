/// <summary>
/// State tagged EState.PrepareDeath; Create yields an instance for the matching token and null for
/// any other.
/// </summary>
public class PrepareDeathState : BaseState
{
	protected PrepareDeathState()
		:base(EState.PrepareDeath)
	{
	}

	public static PrepareDeathState Create(int token)
	{
		if (token == CreationToken)
			return new PrepareDeathState();
		
		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
