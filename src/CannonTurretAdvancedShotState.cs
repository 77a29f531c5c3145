/// <summary>
/// State tagged EState.CannonTurretAdvancedShot, exposed as Factory.CannonAdvancedTurretShot;
/// Create returns null unless passed the token the factory set.
/// </summary>
public class CannonTurretAdvancedShotState : BaseState
{
	protected CannonTurretAdvancedShotState()
		: base(EState.CannonTurretAdvancedShot)
        {
        }

        public static CannonTurretAdvancedShotState Create(int token)
	{
		if (token == CreationToken)
			return new CannonTurretAdvancedShotState();

		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
