/// <summary>
/// State tagged EState.HowitzerTurretPrepare; Create returns a new instance for the factory token
/// and null for any other value.
/// </summary>
public class HowitzerTurretPrepareState : BaseState
{
	protected HowitzerTurretPrepareState()
		: base(EState.HowitzerTurretPrepare)
	{
	}

	public static HowitzerTurretPrepareState Create(int token)
	{
		if (token == CreationToken)
			return new HowitzerTurretPrepareState();

		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
