/// <summary>
/// Button action visitor that hovers through the repair hover visitor.
/// </summary>
public class RepairButtonActionVisitor : BaseButtonActionVisitor
{
    #region CLASS_PROPERTIES

    public override IHoverVisitor HoverVisitor { get { return HoverVisitorHolder.RepairHoverVisitor; } }

    #endregion
}
