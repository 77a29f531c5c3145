/// <summary>
/// State tagged EState.GatlingTurretShot; Create checks the token, returning null on a mismatch,
/// and Accept visits it directly.
/// </summary>
public class GatlingTurretShotState : BaseState
{
	protected GatlingTurretShotState()
		: base(EState.GatlingTurretShot)
	{
	}

	public static GatlingTurretShotState Create(int token)
	{
		if (token == CreationToken)
			return new GatlingTurretShotState();

		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
