/// <summary>
/// Builds a pile's container context from the economy item context of its goods type. viewUri holds
/// the pile model URI followed by the first goods view URI, and that goods view URI also serves as
/// the model when none is set. The icon is copied.
/// </summary>
public class EconomyPileContext : ContainerContext
{
    public EEconomyGoodsType goodsType;

    public EconomyPileContext(EEconomyGoodsType pileGoodsType)
    {
        goodsType = pileGoodsType;

        EconomyItemContext goods_context = SpecialModifiersEconomy.Context.GetEconomyItemContext(goodsType);

        string container_model_uri = goods_context.pileModelUri;
        string goods_view_uri = string.Empty;

        if (goods_context.viewUri.Length > 0)
        {
            goods_view_uri = goods_context.viewUri[0];

            if (string.IsNullOrEmpty(container_model_uri))
            {
                container_model_uri = goods_view_uri;
            }
        }


        this.viewUri = new string[] { container_model_uri, goods_view_uri };
        this.icon = goods_context.icon;
    }

}
