/// <summary>
/// State whose ID is EState.CarriageDetach; Create builds an instance only for the factory token,
/// else returns null.
/// </summary>
public class CarriageDetachedState : BaseState
{
	protected  CarriageDetachedState()
		: base(EState.CarriageDetach)
	{
	}
	
	public static CarriageDetachedState Create(int token)
	{
		if (token == CreationToken)
			return new CarriageDetachedState();
		
		return null;
	}
	

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
