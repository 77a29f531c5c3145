/// <summary>
/// State tagged EState.CudgelAttack; Create builds an instance only for the matching token,
/// returning null otherwise.
/// </summary>
public class CudgelAttackState : BaseState
{
	protected CudgelAttackState()
		:base(EState.CudgelAttack)
	{
	}
	
	public static CudgelAttackState Create(int token)
	{
		if (token == CreationToken)
			return new CudgelAttackState();
		
		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
