/// <summary>
/// Adds nothing to BaseHoverVisitor; only its HoverableComponent overloads have any effect.
/// </summary>
public class EmptyHoverVisitor : BaseHoverVisitor
{
    public EmptyHoverVisitor()
    {
    }
}
