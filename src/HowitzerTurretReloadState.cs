/// <summary>
/// State tagged EState.HowitzerTurretReload; Create builds it only for the matching token, and
/// Accept dispatches to its own visitor overload.
/// </summary>
public class HowitzerTurretReloadState : BaseState
{
	protected HowitzerTurretReloadState()
		: base(EState.HowitzerTurretReload)
	{
	}

	public static HowitzerTurretReloadState Create(int token)
	{
		if (token == CreationToken)
			return new HowitzerTurretReloadState();

		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
