/// <summary>
/// Ability action visitor for the bow, using the attack hover visitor.
/// </summary>
public class BowAbilityActionVisitor : BaseAbilityActionVisitor
{
    #region CLASS_PROPERTIES

    public override IHoverVisitor HoverVisitor { get { return HoverVisitorHolder.AttackHoverVisitor; } }

    #endregion
}
