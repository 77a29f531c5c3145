/// <summary>
/// State tagged EState.PrepareThrow; Create returns null unless given the token the factory set.
/// </summary>
public class PrepareThrowState : BaseState
{
	protected PrepareThrowState()
		:base(EState.PrepareThrow)
	{
	}
	
	public static PrepareThrowState Create(int token)
	{
		if (token == CreationToken)
			return new PrepareThrowState();
		
		return null;
	}
	
	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);			
	}
}
