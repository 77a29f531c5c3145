/// <summary>
/// State tagged EState.FistsAttack; Create returns an instance only when given the factory token,
/// otherwise null.
/// </summary>
public class FistsAttackState : BaseState
{
	protected FistsAttackState()
		:base(EState.FistsAttack)
	{
	}

	public static FistsAttackState Create(int token)
	{
		if (token == CreationToken)
			return new FistsAttackState();
		
		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
