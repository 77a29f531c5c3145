/// <summary>
/// Button action visitor whose hover feedback comes from the attack hover visitor.
/// </summary>
public class AttackButtonActionVisitor : BaseButtonActionVisitor
{
    #region CLASS_PROPERTIES

    public override IHoverVisitor HoverVisitor { get { return HoverVisitorHolder.AttackHoverVisitor; } }

    #endregion
}
