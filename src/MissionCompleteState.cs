/// <summary>
/// State tagged EState.MissionComplete; Create returns null unless passed the token the factory
/// set.
/// </summary>
public class MissionCompleteState : BaseState
{
	protected MissionCompleteState()
	: base(EState.MissionComplete)
{
}

public static MissionCompleteState Create(int token)
{
	if (token == CreationToken)
		return new MissionCompleteState();
	
	return null;
}

public override void Accept(IStateVisitor visitor)
{
	visitor.Visit(this);
}
}
