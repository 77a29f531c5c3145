/// <summary>
/// State tagged EState.Enabled; Create returns null unless passed the token the factory set.
/// </summary>
public class EnabledState : BaseState
{
	protected EnabledState()
		: base(EState.Enabled)
	{
	}

	public static EnabledState Create(int token)
	{
		if (token == CreationToken)
			return new EnabledState();
		
		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
