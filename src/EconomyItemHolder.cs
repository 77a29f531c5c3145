/// <summary>
/// Item holder for the designer-set EconomyItemContext.
/// </summary>
public class EconomyItemHolder : ItemHolder<EconomyItemContext>
{
}
