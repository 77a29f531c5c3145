/// <summary>
/// Ability action visitor that reuses the attack hover visitor for feedback.
/// </summary>
public class MeleeAbilityActionVisitor : BaseAbilityActionVisitor
{
    #region CLASS_PROPERTIES

    public override IHoverVisitor HoverVisitor { get { return HoverVisitorHolder.AttackHoverVisitor; } }

    #endregion
}
