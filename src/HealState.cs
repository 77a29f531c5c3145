/// <summary>
/// State tagged EState.Heal; Create returns null unless given the token the factory set.
/// </summary>
public class HealState : BaseState
{
	protected HealState()
		:base (EState.Heal)
	{
	}

	public static HealState Create(int token)
	{
		if (token == CreationToken)
			return new HealState();
		
		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
