/// <summary>
/// Ignores every click through the inherited no-op handlers, and hovers with the empty hover
/// visitor.
/// </summary>
public class EmptyActionVisitor : BaseActionVisitor
{
	public override IHoverVisitor HoverVisitor { get { return HoverVisitorHolder.EmptyHoverVisitor; } }
}
