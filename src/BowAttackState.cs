/// <summary>
/// State whose ID is EState.BowShot; Create builds it only for the matching token and returns null
/// otherwise.
/// </summary>
public class BowAttackState : BaseState
{
	protected BowAttackState()
		:base(EState.BowShot)
	{
	}
	
	public static BowAttackState Create(int token)
	{
		if (token == CreationToken)
			return new BowAttackState();
		
		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
