/// <summary>
/// Button action visitor sharing the heal hover visitor with the heal ability.
/// </summary>
public class HealButtonActionVisitor : BaseButtonActionVisitor
{
    #region CLASS_PROPERTIES

    public override IHoverVisitor HoverVisitor { get { return HoverVisitorHolder.HealHoverVisitor; } }

    #endregion
}
