/// <summary>
/// State tagged EState.Consume; Create returns null unless given the token the factory set.
/// </summary>
public class ConsumeState : BaseState
{
	protected ConsumeState()
		:base(EState.Consume)
	{
	}

	public static ConsumeState Create(int token)
	{
		if (token == CreationToken)
			return new ConsumeState();
		
		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
