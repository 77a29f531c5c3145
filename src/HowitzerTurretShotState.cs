/// <summary>
/// State tagged EState.HowitzerTurretShot; Create checks the token, returning null on a mismatch,
/// and Accept visits it directly.
/// </summary>
public class HowitzerTurretShotState : BaseState
{
	protected HowitzerTurretShotState()
		: base(EState.HowitzerTurretShot)
	{
	}

	public static HowitzerTurretShotState Create(int token)
	{
		if (token == CreationToken)
			return new HowitzerTurretShotState();

		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
