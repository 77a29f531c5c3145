/// <summary>
/// State tagged EState.CannonTurretPrepare; Create returns a new instance for the factory token and
/// null for any other value.
/// </summary>
public class CannonTurretPrepareState : BaseState
{
	protected CannonTurretPrepareState()
		: base(EState.CannonTurretPrepare)
	{
	}

	public static CannonTurretPrepareState Create(int token)
	{
		if (token == CreationToken)
			return new CannonTurretPrepareState();

		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
