/// <summary>
/// State tagged EState.EnterTrain; Create returns an instance only for the factory token, and null
/// for any other.
/// </summary>
public class EnterTrainState : BaseState
{
	protected EnterTrainState()
		:base(EState.EnterTrain)
	{
	}
	
	public static EnterTrainState Create(int token)
	{
		if (token == CreationToken)
			return new EnterTrainState();
		
		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
