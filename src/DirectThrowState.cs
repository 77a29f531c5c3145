/// <summary>
/// State whose ID is EState.Throw rather than a value of its own; visitors still identify it
/// through the DirectThrowState overload.
/// </summary>
public class DirectThrowState : BaseState
{
	protected DirectThrowState()
		:base(EState.Throw)
	{
	}

	public static DirectThrowState Create(int token)
	{
		if (token == CreationToken)
			return new DirectThrowState();
		
		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
