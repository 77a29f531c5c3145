/// <summary>
/// Ability action visitor that hovers through the rifle ability hover visitor.
/// </summary>
public class RifleAbilityActionVisitor : BaseAbilityActionVisitor
{
    #region CLASS_PROPERTIES

    public override IHoverVisitor HoverVisitor { get { return HoverVisitorHolder.RifleAbilityHoverVisitor; } }

    #endregion
}
