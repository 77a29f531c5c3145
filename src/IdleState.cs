/// <summary>
/// State tagged EState.Idle; Create returns an instance for the factory token, otherwise null.
/// </summary>
public class IdleState : BaseState
{
	protected IdleState() 
		: base(EState.Idle)
	{
	}

	public static IdleState Create(int token)
	{
		if (token == CreationToken)
			return new IdleState();

		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
