/// <summary>
/// State tagged EState.Disabled; Create builds an instance only for the factory token, else returns
/// null.
/// </summary>
public class DisabledState : BaseState
{
	protected DisabledState()
		:base(EState.Disabled)
	{
	}

	public static DisabledState Create(int token)
	{
		if (token == CreationToken)
			return new DisabledState();
		
		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
