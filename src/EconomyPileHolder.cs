/// <summary>
/// Item holder for the designer-set EconomyPileContext.
/// </summary>
public class EconomyPileHolder : ItemHolder<EconomyPileContext>
{
}
