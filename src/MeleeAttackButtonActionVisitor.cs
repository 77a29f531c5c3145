/// <summary>
/// Button action visitor using the dedicated melee-attack hover visitor.
/// </summary>
public class MeleeAttackButtonActionVisitor : BaseButtonActionVisitor
{
    #region CLASS_PROPERTIES

    public override IHoverVisitor HoverVisitor { get { return HoverVisitorHolder.MeleeAttackHoverVisitor; } }

    #endregion
}
