/// <summary>
/// State tagged EState.CannonTurretReload; Create checks the token, returning null on a mismatch,
/// and Accept visits it directly.
/// </summary>
public class CannonTurretReloadState : BaseState
{
	protected CannonTurretReloadState()
		: base(EState.CannonTurretReload)
	{
	}

	public static CannonTurretReloadState Create(int token)
	{
		if (token == CreationToken)
			return new CannonTurretReloadState();

		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
