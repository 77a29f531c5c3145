/// <summary>
/// State tagged EState.HandleBraking; Create yields an instance only for the matching token and
/// null otherwise.
/// </summary>
public class HandleBrakingState : BaseState
{
	protected HandleBrakingState()
		: base(EState.HandleBraking)
	{
	}
	
	public static HandleBrakingState Create(int token)
	{
		if (token == CreationToken)
			return new HandleBrakingState();
		
		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
