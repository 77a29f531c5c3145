/*
 * Wraps one economy table row, finding its parts by child path in the instantiated row object. The
 * constructor clones one goods cell per goods kind from a template in the row, hiding cells for
 * station goods or disallowed goods as NUEconomy hides their headers. Fill writes a content item
 * into the row: the distance or a shared marker image, the town name and government icon, and a
 * subscription clock. For visited towns it also writes each good's trend, price and quantity.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class NUEconomyItem
{
    public Text txtDistance;
    public Text txtTownName;
    public Image imgFraction;
    public Image imgClock;
    public Image imgBG;

    public GameObject go;
    public GameObject goodsItemTemplate;
    public GameObject panelGoods;
    public GameObject panelText;
    public NUToolTip clockToolTip;

    /// <summary>
    /// Indexed by goods kind, in the same order as the header columns.
    /// </summary>
    public NUGoodsItem[] nuGoodsItemList = new NUGoodsItem[Economy.GoodsKindQuantity];

    public NUEconomyItem(GameObject _go)
    {
        go = _go;

        Transform goTransform = go.transform;
        imgBG = go.GetComponent<Image>();
        // Paths must match the row template; Transform.FindChild gives null for a missing path,
        // and GetComponent on it throws.
        txtDistance = goTransform.FindChild("imgDistance/txtDistance").GetComponent<Text>();
        txtTownName = goTransform.FindChild("panelTown/txtTown").GetComponent<Text>();
        imgFraction = goTransform.FindChild("panelTown/Image").GetComponent<Image>();
        imgClock = goTransform.FindChild("panelTown/imgClock").GetComponent<Image>();
        clockToolTip = imgClock.GetComponent<NUToolTip>();

        panelText = goTransform.FindChild("panelGoods/captionImg/Text").gameObject;
        panelGoods = goTransform.FindChild("panelGoods/goodsColumns").gameObject;
        goodsItemTemplate = panelGoods.transform.FindChild("goodsItemTemplate").gameObject;
        for (int i = 0, cnt = Economy.GoodsKindQuantity; i < cnt; i++)
        {
            GameObject goodsItem = UnityEngine.Object.Instantiate(goodsItemTemplate);
            goodsItem.SetActive(true);
            goodsItem.transform.SetParent(panelGoods.transform);
            goodsItem.transform.localScale = Vector3.one;
            goodsItem.name = "goodsItem (" + i + ")";

            nuGoodsItemList[i] = new NUGoodsItem(goodsItem);
            EEconomyGoodsType goodsType = (EEconomyGoodsType)i;
            ItemStorageData iss = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.GetEconomyItemStorageData(goodsType);
            bool hideColumn = i == (int)EEconomyGoodsType.StationGoods || !iss.permissions.Allowed;
            if (hideColumn)
            {
                goodsItem.SetActive(false);
            }
        }
        goodsItemTemplate.SetActive(false);
    }

    public void Fill(EconomyContentItem economyItem) 
    {
        Economy economy = economyItem.economy;

        // Only one imgWalter exists, owned by the economy dialog, so distance 0 moves it into this
        // cell in place of the number.
        if (economyItem.distance == 0)
        {
            Image walter = UIManager.instance.Economy.imgWalter;
            walter.transform.SetParent(txtDistance.gameObject.transform, false);
            walter.gameObject.SetActive(true);
            txtDistance.text = String.Empty;
        }
        else
        {
            txtDistance.text = economyItem.distance.ToString(String.Empty);
            Image walter = UIManager.instance.Economy.imgWalter;
            // Checking the parent stops a row that no longer holds the image from hiding it,
            // whatever order rows are refilled in.
            if (walter.transform.parent == txtDistance.transform)
            {
                walter.gameObject.SetActive(false);
            }
        }

        txtTownName.text = economyItem.town.Name.Localize(ELCategory.Name);
        imgFraction.sprite = economy.Town.government.Org.Icon;

        // Live goods are used with a subscription or when the player is at this town; otherwise
        // cached goods are used, falling back to live ones when none is cached.
        bool hasSubscription = economy.HasSubscription || economy.Town.ParentId == Game.player.CurrentNodeId;
        // The clock shows only for visited towns without live data.
        if (hasSubscription || !economy.Town.IsVisited)
        {
            imgClock.gameObject.SetActive(false);
        }
        else
        {
            imgClock.gameObject.SetActive(true);
            clockToolTip.text = economy.SubscriptionToolTipText;
        }

        int goodColumnIndex = 0;
        bool visited = economyItem.town.IsVisited;
        //fill goods
        for (int i = 0, cnt = Economy.GoodsKindQuantity; i < cnt; i++)
        {
            // goodColumnIndex always equals i, so goods kind i fills cell i.
            NUGoodsItem nuGoodsItem = nuGoodsItemList[goodColumnIndex++];
            EconomyGoods goods = hasSubscription ? economy[i] : economy.GetCachedGoods((EEconomyGoodsType)i);
            if (goods == null)
            {
                goods = economy[i];
            }

            nuGoodsItem.SetVisible(visited);
            nuGoodsItem.imgContraband.gameObject.SetActive(goods.isContraband);

            if (visited)
            {
                // The panel switch depends only on visited, so each pass sets it the same way.
                panelGoods.SetActive(true);
                panelText.SetActive(false);

                // Trend arrows hide for minor goods or when trading clues are off; otherwise
                // incrementRate above 0 shows the up icon, and 0 or below shows the down icon.
                if (goods.IsMinorUsing || !Game.economyManager.TradingClues)
                {
                    nuGoodsItem.imgTrandSmall.gameObject.SetActive(false);
                }
                else
                {
                    nuGoodsItem.imgTrandSmall.gameObject.SetActive(true);
                    nuGoodsItem.imgTrandSmall.sprite = goods.incrementRate > 0
                        ? BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.iconGoodsTrandUp
                        : BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.iconGoodsTrandDown;
                }

                bool buy = NUEconomy.ShowPriceBuyInTown;
                // The dialog's buy or sell toggle chooses which price is shown.
                float price = buy ? goods.BuyPrice : goods.SellPrice;
                nuGoodsItem.txtPrice.text = UIHelper.MoneyToString(price, true, false, false);
                var s = goods.Quantity.ToString(String.Empty);
                // Zero stock is shown in grey.
                if (goods.Quantity == 0)
                {
                    s = s.SetColor(Color.grey);
                }
                nuGoodsItem.txtQuantity.text = s;
            }
            else
            {
                panelGoods.SetActive(false);
                panelText.SetActive(true);
                panelText.GetComponent<Text>().text = "City wasn't visited yet.".Localize(ELCategory.UGUI);
            }
        }
    }
}
