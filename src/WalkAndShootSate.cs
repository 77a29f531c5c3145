/// <summary>
/// Состояние ходьбы-стрельбы
/// </summary>
public class WalkAndShootSate : ComplexState
{
    protected WalkAndShootSate() : base(Factory.Walk, Factory.PistolShot, EState.WalkAndShoot) { }

    public static WalkAndShootSate Create(int token)
    {
        if (token == CreationToken)
        {
            return new WalkAndShootSate();
        }

        return null;
    }

    public override void Accept(IStateVisitor visitor)
    {
        // base.Accept runs before visitor.Visit(this), so this state's own Visit call comes last.
        // WalkState uses the opposite order.
        base.Accept(visitor);
        visitor.Visit(this);
    }
}
