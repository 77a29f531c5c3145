/// <summary>
/// State tagged EState.PrepareRifleShot; Create checks the token, returning null on a mismatch, and
/// Accept visits it directly.
/// </summary>
public class PrepareRifleShotState : BaseState
{
	protected PrepareRifleShotState()
		:base(EState.PrepareRifleShot)
	{
	}
	
	public static PrepareRifleShotState Create(int token)
	{
		if (token == CreationToken)
			return new PrepareRifleShotState();
		
		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
