/// <summary>
/// State tagged EState.MissionInProgress; Create checks the factory token and returns null when it
/// does not match.
/// </summary>
public class MissionInProgressState : BaseState
{
	protected MissionInProgressState()
		: base(EState.MissionInProgress)
	{
	}
	
	public static MissionInProgressState Create(int token)
	{
		if (token == CreationToken)
			return new MissionInProgressState();
		
		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
