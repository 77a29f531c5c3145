/// <summary>
/// State tagged EState.Boosting; a wrong token makes Create return null instead of an instance.
/// </summary>
public class BoostingState : BaseState
{
	protected BoostingState()
		: base(EState.Boosting)
	{
	}

	public static BoostingState Create(int token)
	{
		if (token == CreationToken)
			return new BoostingState();

		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
