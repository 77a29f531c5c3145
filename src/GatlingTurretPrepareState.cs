/// <summary>
/// State tagged EState.GatlingTurretPrepare, exposed as Factory.GatlingTurretPrepapre; Create needs
/// the factory token and otherwise returns null.
/// </summary>
public class GatlingTurretPrepareState : BaseState
{
	protected GatlingTurretPrepareState()
		: base(EState.GatlingTurretPrepare)
	{
	}

	public static GatlingTurretPrepareState Create(int token)
	{
		if (token == CreationToken)
			return new GatlingTurretPrepareState();

		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
