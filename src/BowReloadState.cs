/// <summary>
/// State tagged EState.BowReload; Accept dispatches to the visitor's BowReloadState overload, and
/// Create needs the factory token.
/// </summary>
public class BowReloadState : BaseState
{
	protected BowReloadState()
		:base(EState.BowReload)
	{
	}

	public static BowReloadState Create(int token)
	{
		if (token == CreationToken)
			return new BowReloadState();

		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
