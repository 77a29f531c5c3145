/// <summary>
/// State tagged EState.CannonTurretShot; Create returns an instance only for the factory token, and
/// null for any other.
/// </summary>
public class CannonTurretShotState : BaseState
{
	protected CannonTurretShotState()
		: base(EState.CannonTurretShot)
	{
	}

	public static CannonTurretShotState Create(int token)
	{
		if (token == CreationToken)
			return new CannonTurretShotState();

		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
