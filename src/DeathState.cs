/// <summary>
/// State tagged EState.Death; Create returns an instance for the factory token and null otherwise.
/// </summary>
public class DeathState : BaseState
{
	protected DeathState()
		:base(EState.Death)
	{
	}

	public static DeathState Create(int token)
	{
		if (token == CreationToken)
			return new DeathState();
		
		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
