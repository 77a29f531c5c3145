/// <summary>
/// Ability action visitor that hovers through the heal hover visitor.
/// </summary>
public class HealAbilityActionVisitor : BaseAbilityActionVisitor
{
    #region CLASS_PROPERTIES
	
    public override IHoverVisitor HoverVisitor { get { return HoverVisitorHolder.HealHoverVisitor; } }

	#endregion
}
