/// <summary>
/// State tagged EState.JointFix; Create yields null for any token except the one the factory set.
/// </summary>
public class JointFixState : BaseState
{
	protected JointFixState()
		: base (EState.JointFix)
	{
	}

	public static JointFixState Create(int token)
	{
		if (token == CreationToken)
			return new JointFixState();
		
		return null;
	}

	public override void Accept(IStateVisitor visitor)
	{
		visitor.Visit(this);
	}
}
