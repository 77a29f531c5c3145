/// <summary>
/// State tagged EState.GatlingTurretReload; Create returns a new instance for the factory token and
/// null for any other value.
/// </summary>
public class GatlingTurretReloadState : BaseState
{
	protected GatlingTurretReloadState()
		: base(EState.GatlingTurretReload)
	{
	}

	public static GatlingTurretReloadState Create(int token)
	{
		if (token == CreationToken)
			return new GatlingTurretReloadState();

		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
