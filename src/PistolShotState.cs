/// <summary>
/// State tagged EState.PistolShot; Create returns null for any token other than the one the factory
/// set.
/// </summary>
public class PistolShotState : BaseState
{
	protected PistolShotState()
		: base(EState.PistolShot)
	{
	}

	public static PistolShotState Create(int token)
	{
		if (token == CreationToken)
			return new PistolShotState();
		
		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);	
	}
}
