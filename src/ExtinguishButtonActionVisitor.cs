/// <summary>
/// Button action visitor that hovers through the extinguish hover visitor.
/// </summary>
public class ExtinguishButtonActionVisitor : BaseButtonActionVisitor
{
    #region CLASS_PROPERTIES

    public override IHoverVisitor HoverVisitor { get { return HoverVisitorHolder.ExtinguishHoverVisitor; } }

    #endregion
}
