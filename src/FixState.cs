/// <summary>
/// State tagged EState.Fix; Create returns null for any token except the factory's.
/// </summary>
public class FixState : BaseState
{
	protected FixState()
		:base(EState.Fix)
	{
	}

	public static FixState Create(int token)
	{
		if (token == CreationToken)
			return new FixState();
		
		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
