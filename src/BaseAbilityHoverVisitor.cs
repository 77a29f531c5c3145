/// <summary>
/// Hover visitor that adds nothing to BaseHoverVisitor's behaviour.
/// </summary>
public class BaseAbilityHoverVisitor : BaseHoverVisitor { }
