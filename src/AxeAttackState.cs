/// <summary>
/// State tagged EState.AxeAttack; Create returns an instance only when given the factory token,
/// otherwise null.
/// </summary>
public class AxeAttackState : BaseState
{
	protected AxeAttackState()
		:base(EState.AxeAttack)
	{
	}
	
	public static AxeAttackState Create(int token)
	{
		if (token == CreationToken)
			return new AxeAttackState();
		
		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
