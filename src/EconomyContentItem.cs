/// <summary>
/// Copies each town's goods economy into per-goods price rows and provides comparers for sorting
/// those town rows. The constructor reads every goods slot through the Economy indexer. The price
/// and increment-ratio comparers read static NUEconomy state: the selected column minus 2 picks the
/// goods slot, and the buy/sell toggle picks which value is compared and in which direction.
/// </summary>
public class PriceItem
{
    public int quantity;
    public int priceBuy;
    public int priceSell;
    public float incrementGoodsRatio;
}

public class EconomyContentItem
{
    public PriceItem[] priceItemArray;
    public int distance;
    public string TownName { get; private set; }
    public Economy economy;
    public WorldMapTown town;

    public EconomyContentItem(Economy economy, int distance)
    {
        this.distance = distance;
        this.economy = economy;
        town = economy.Town;
        TownName = SystemClassExtension.Localize(town.Name, ELCategory.Name);

        priceItemArray = new PriceItem[Economy.GoodsKindQuantity];

        for (int i = 0, max = Economy.GoodsKindQuantity; i < max; i++)
        {
            EconomyGoods goods = economy[i];
            PriceItem priceItem = new PriceItem();
            priceItem.quantity = goods.Quantity;
            // The int casts drop any fractional part, so a buy price of 12.9 is stored as 12.
            priceItem.priceBuy = (int)goods.BuyPrice;
            priceItem.priceSell = (int)goods.SellPrice;
            priceItem.incrementGoodsRatio = goods.incrementRate;


            priceItemArray[i] = priceItem;
        }
    }

    public static int ComparisonByPrice(EconomyContentItem itemA, EconomyContentItem itemB)
    {
        // The first goods column is column 2, which maps to slot 0, so the selected column must
        // lie between 2 and GoodsKindQuantity + 1.
        int goodsIndex = NUEconomy.SelectedColumnGoodsIndex - 2;
        PriceItem a = itemA.priceItemArray[goodsIndex];
        PriceItem b = itemB.priceItemArray[goodsIndex];


        //sort across price of selected goods.
        if (NUEconomy.ShowPriceBuyInTown)
        {
            // In the buy view, cheaper buy prices sort first. Equal prices put the larger stock
            // first and then order by ordinal town name.
            if (a.priceBuy == b.priceBuy)
            {
                if (a.quantity == b.quantity)
                {
                    return string.CompareOrdinal(itemA.TownName, itemB.TownName);
                }
                return a.quantity > b.quantity ? -1 : 1;
            }
            return a.priceBuy < b.priceBuy ? -1 : 1;
        }
        else
        {
            if (a.priceSell == b.priceSell)
            {
                if (a.quantity == b.quantity)
                {
                    return string.CompareOrdinal(itemA.TownName, itemB.TownName);
                }
                return a.quantity > b.quantity ? -1 : 1;
            }
            // In the sell view the highest sell price comes first, so 30 sorts before 25.
            return a.priceSell > b.priceSell ? -1 : 1;
        }
    }

    public static int ComparisonByGoodsIncrementRatio(EconomyContentItem itemA, EconomyContentItem itemB)
    {
        int goodsIndex = NUEconomy.SelectedColumnGoodsIndex - 2;
        PriceItem a = itemA.priceItemArray[goodsIndex];
        PriceItem b = itemB.priceItemArray[goodsIndex];

        // Ratios that compare as equal order by town name only. Otherwise the buy view puts the
        // higher ratio first and the sell view the lower.
        if (MathHelper.AreFloatsEqual(a.incrementGoodsRatio, b.incrementGoodsRatio))
        {
            return string.CompareOrdinal(itemA.TownName, itemB.TownName);
        }
        if (NUEconomy.ShowPriceBuyInTown)
        {
            return a.incrementGoodsRatio > b.incrementGoodsRatio ? -1 : 1;
        }

        return a.incrementGoodsRatio < b.incrementGoodsRatio ? -1 : 1;
    }

    public static int ComparisonByDistance(EconomyContentItem itemA, EconomyContentItem itemB)
    {
        if (itemA.distance == itemB.distance)
        {
            // The sort is ascending by distance, and equal distances report no preference.
            return 0;
        }
        return itemA.distance > itemB.distance ? 1 : -1;
    }

    public static int ComparisonByTownName(EconomyContentItem itemA, EconomyContentItem itemB)
    {
        // Ordinal comparison orders by character code rather than culture rules, so "Zeta" sorts
        // before "alpha".
        return string.CompareOrdinal(itemA.TownName, itemB.TownName);
    }
}
