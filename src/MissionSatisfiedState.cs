/// <summary>
/// State tagged EState.MissionSatisfied; Create builds an instance only for the matching token,
/// else returns null.
/// </summary>
public class MissionSatisfiedState : BaseState
{
	protected MissionSatisfiedState()
		: base(EState.MissionSatisfied)
	{
	}
	
	public static MissionSatisfiedState Create(int token)
	{
		if (token == CreationToken)
			return new MissionSatisfiedState();
		
		return null;
	}
	
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
