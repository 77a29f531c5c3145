/// <summary>
/// State whose ID is EState.CarriageSpeedup; Create checks the factory token and returns null when
/// it does not match.
/// </summary>
public class EngineSpeedUpState : BaseState
{
	protected EngineSpeedUpState()
		: base(EState.CarriageSpeedup)
	{
	}
	
	public static EngineSpeedUpState Create(int token)
	{
		if (token == CreationToken)
			return new EngineSpeedUpState();
		
		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
