/// <summary>
/// State tagged EState.KnifeAttack; Create returns an instance only when given the factory token,
/// otherwise null.
/// </summary>
public class KnifeAttackState : BaseState
{
	protected KnifeAttackState()
		:base(EState.KnifeAttack)
	{
	}
	
	public static KnifeAttackState Create(int token)
	{
		if (token == CreationToken)
			return new KnifeAttackState();
		
		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
