/// <summary>
/// Prices buying and selling a tradeable; count defaults to 1, so leaving it out prices a single
/// unit.
/// </summary>
public interface IPriceProvider
{
    float BuyPrice(ITradeable tradeable, int count = 1);
    float SellPrice(ITradeable tradeable, int count = 1);
}
