/// <summary>
/// State tagged EState.PrepareBow; Create returns an instance only when given the factory token,
/// otherwise null.
/// </summary>
public class PrepareBowState : BaseState
{
	protected PrepareBowState()
		: base(EState.PrepareBow)
	{
	}

	public static PrepareBowState Create(int token)
	{
		if (token == CreationToken)
			return new PrepareBowState();

		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
