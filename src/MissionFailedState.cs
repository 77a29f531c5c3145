/// <summary>
/// State tagged EState.MissionFailed; Create returns an instance only for the factory token, and
/// null for any other.
/// </summary>
public class MissionFailedState : BaseState
{
	protected MissionFailedState()
		: base(EState.MissionFailed)
	{
	}
	
	public static MissionFailedState Create(int token)
	{
		if (token == CreationToken)
			return new MissionFailedState();
		
		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
