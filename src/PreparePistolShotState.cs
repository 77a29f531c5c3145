/// <summary>
/// State tagged EState.PreparePistolShot; Create returns a new instance for the factory token and
/// null for any other value.
/// </summary>
public class PreparePistolShotState : BaseState
{
	protected PreparePistolShotState()
		:base(EState.PreparePistolShot)
	{
	}
	
	public static PreparePistolShotState Create(int token)
	{
		if (token == CreationToken)
			return new PreparePistolShotState();
		
		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
