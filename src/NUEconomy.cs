/*
 * Builds the economy table: one row per town showing distance, name and, per goods kind, price and
 * quantity. UpdateInfo refreshes labels, creates goods header columns once, recreates rows when
 * the town count changes, and gathers one content item per town. It then hides disallowed goods
 * columns and reapplies the last sort. SortColumn orders the content list, marks the chosen header
 * and calls FillTable, which copies items into rows by index. The table refreshes on Show, on a
 * buy or sell toggle, on each update event and on a language change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

public class NUEconomy : NUDialog<NUEconomy>, IEventUpdateable, ILocalized
{
    private enum EColumn
    {
        Distance,
        TownName,
        Goods,
    }

    /// <summary>
    /// Defaults to Distance, the first enum value, so the first fill sorts by distance.
    /// </summary>
    private EColumn _lastSortedColumn;

    public Image buttonSortDistance;
    public Image buttonSortByTownName;
    public Image imgWalter;

    public GameObject headerGoodsGO;
    public GameObject goodsHeaderTemplate;
    public GameObject scrollPanelGO;
    public GameObject lineItemTemplate;
    public Text headerDistnceText;

    public Text txtShowPrices;
    public Text txtCityProduces;
    public Text txtCityConsumes;
    public Text txtContraband;

    public Button btnPriceBuy;
    public Button btnPriceSell;
    /// <summary>
    /// Indexes 0 and 1 are the distance and town name markers; goods header markers are appended
    /// after them, so goods column i sits at i + 2.
    /// </summary>
    public List<GameObject> _selectColumn;

    private readonly List<GameObject> _goodsHeaderColumns = new List<GameObject>();

    private readonly List<NUEconomyItem> _nuEconomyItemList = new List<NUEconomyItem>();
    private readonly List<EconomyContentItem> _economyContentItemList = new List<EconomyContentItem>();

    /// <summary>
    /// Marker index of the sorted goods column, already offset by 2; only a header click sets it.
    /// </summary>
    public static int SelectedColumnGoodsIndex { get; private set; }
    /// <summary>
    /// Starts false and the first Show flips it, so the table opens on buy prices.
    /// </summary>
    public static bool ShowPriceBuyInTown { get; private set; }

    private bool _isInited;

    private void Awake()
    {
        // Both subscriptions are undone in OnDestroy.
        UIManager.instance.SubscribeForUpdate(this);
        LocalizationHelper.RegisterLocalized(this);
    }

    protected override DialogCustomize Customize()
    {
        return new DialogCustomize("Economy".Localize(ELCategory.GameLogic));
    }

    public override void Show(bool show = true)
    {
        if (show)
        {
            // New event objects drop earlier listeners, so repeated Show calls don't stack
            // handlers.
            btnPriceBuy.onClick = new Button.ButtonClickedEvent();
            btnPriceBuy.onClick.AddListener(OnClickButtonSelectPriceKind);

            btnPriceSell.onClick = new Button.ButtonClickedEvent();
            btnPriceSell.onClick.AddListener(OnClickButtonSelectPriceKind);

            if (!_isInited)
            {
                _isInited = true;
                OnClickButtonSelectPriceKind();
            }

            UpdateInfo();
        }

        base.Show(show);
    }

    private void OnClickButtonSelectPriceKind()
    {
        // Both buttons share this handler and flip the mode; the button for the current mode is
        // made non-interactable.
        ShowPriceBuyInTown = !ShowPriceBuyInTown;

        btnPriceBuy.interactable = !ShowPriceBuyInTown;
        btnPriceSell.interactable = ShowPriceBuyInTown;

        UpdateInfo();
    }

    private void FillTable()
    {
        // iLastVisible always equals i, so shading alternates by position: even rows get the
        // default color, odd rows UIHelper.GetColor(0, 0, 0, 50).
        int iLastVisible = 0;
        // Fill table with content
        for (int i = 0, cnt = _nuEconomyItemList.Count; i < cnt; i++)
        {
            NUEconomyItem lineItem = _nuEconomyItemList[i];
            // Rows and content items pair by index; UpdateInfo builds both with one entry per
            // town.
            lineItem.Fill(_economyContentItemList[i]);
            lineItem.imgBG.color = iLastVisible++ % 2 == 0 ? default(Color) : UIHelper.GetColor(0, 0, 0, 50);
        }
    }

    private void UpdateInfo()
    {
        txtShowPrices.text = "Show prices:".Localize(ELCategory.GameLogic);
        txtCityProduces.text = "City produces".Localize(ELCategory.GameLogic);
        txtCityConsumes.text = "City consumes".Localize(ELCategory.GameLogic);
        txtContraband.text = "Contraband goods".Localize(ELCategory.GameLogic);

        Caption = "Economy".Localize(ELCategory.GameLogic);

        headerDistnceText.text = "Distance".Localize(ELCategory.PhysUnits);

        List<WorldMapTown> towns = Game.wmNodeManager.TownList;
        // fill goods caption
        if (_goodsHeaderColumns.Count == 0)
        {
            for (int i = 0; i < Economy.GoodsKindQuantity; i++)
            {
                EEconomyGoodsType goodsType = (EEconomyGoodsType)i;
                EconomyItemContext eic = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.GetEconomyItemContext(goodsType);

                GameObject go = Instantiate(goodsHeaderTemplate);
                go.SetActive(true);
                go.transform.SetParent(headerGoodsGO.transform);
                go.transform.localScale = Vector3.one;
                go.name = "goodsHeader (" + i + ")";
                Button sortButton = go.transform.FindChild("buttonSort").GetComponent<Button>();
                // A per-iteration copy binds each lambda to its own index; the for variable itself
                // is shared.
                int iTmp = i;
                sortButton.onClick.AddListener(() =>
                {
                    SortColumn(EColumn.Goods, iTmp + 2);
                });

                Image icon = go.transform.FindChild("Image/Icon").GetComponent<Image>();
                icon.sprite = eic.icon;

                GameObject go2 = go.transform.FindChild("imgSelectGoods").gameObject;
                _selectColumn.Add(go2);
                _goodsHeaderColumns.Add(go);
            }

            // Templates are hidden after cloning so they don't show as a column or row themselves.
            goodsHeaderTemplate.SetActive(false);
        }

        // fill content in scrollPanel
        if (_nuEconomyItemList.Count != towns.Count)
        {
            foreach (NUEconomyItem item in _nuEconomyItemList)
            {
                Destroy(item.go);
            }
            _nuEconomyItemList.Clear();

            for (int i = 0; i < towns.Count; i++)
            {
                GameObject go = Instantiate(lineItemTemplate);
                go.SetActive(true);
                go.transform.SetParent(scrollPanelGO.transform);
                go.transform.localScale = Vector3.one;
                go.name = "lineItem (" + i + ")";

                _nuEconomyItemList.Add(new NUEconomyItem(go));
            }

            lineItemTemplate.SetActive(false);
        }

        // get sorting data
        _economyContentItemList.Clear();
        // Distance is measured from the last visited town, converted to kilometres under the
        // metric setting and truncated to int; NUEconomyItem.Fill shows 0 specially.
        int lastVisitedTownId = Game.wmNodeManager.LastVisitedTownId;
        foreach (WorldMapTown town in towns)
        {
            float distance = WorldMap.GetDistanceBetweenTownsInMiles(lastVisitedTownId, town.ParentId);
            if (UIHelper.IsMetricSystem)
            {
                distance *= MathHelper.CnvMileToKm;
            }

            _economyContentItemList.Add(new EconomyContentItem(town.Economy, (int)distance) );
        }

        // hide some columns (if need)
        for (int i = 0; i < Economy.GoodsKindQuantity; i++)
        {
            EEconomyGoodsType goodsType = (EEconomyGoodsType)i;
            ItemStorageData iss = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.GetEconomyItemStorageData(goodsType);
            bool hideColumn = goodsType == EEconomyGoodsType.StationGoods || !iss.permissions.Allowed;
            _goodsHeaderColumns[i].SetActive(!hideColumn);
        }

        for (int i = 0; i < towns.Count; i++)
        {
            NUEconomyItem item = _nuEconomyItemList[i];

            for (int j = 0; j < Economy.GoodsKindQuantity; j++)
            {
                EEconomyGoodsType goodsType = (EEconomyGoodsType)j;
                ItemStorageData iss = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.GetEconomyItemStorageData(goodsType);
                bool hideColumn = goodsType == EEconomyGoodsType.StationGoods || !iss.permissions.Allowed;
                item.nuGoodsItemList[j].go.SetActive(!hideColumn);
            }
        }

        // Reapplies the last sort with no goods index, so a goods sort reuses
        // SelectedColumnGoodsIndex.
        SortColumn(_lastSortedColumn);
    }

    public void SortByDistance()
    {
        SortColumn(EColumn.Distance);
    }

    public void SortByTownName()
    {
        SortColumn(EColumn.TownName);
    }

    private void SortColumn(EColumn column, int goodsIndex = -1)
    {
        _lastSortedColumn = column;

        // Every marker is hidden, then only the chosen column's marker is shown.
        foreach (var oRemove in _selectColumn)
        {
            oRemove.SetActive(false);
        }
        
        switch (_lastSortedColumn)
        {
            case EColumn.Distance:
                // Distance and town name sorts order every town, visited or not.
                _economyContentItemList.Sort(EconomyContentItem.ComparisonByDistance);
                _selectColumn[0].SetActive(true);
                break;

            case EColumn.TownName:
                _economyContentItemList.Sort(EconomyContentItem.ComparisonByTownName);
                _selectColumn[1].SetActive(true);
                break;

            case EColumn.Goods:
                // -1 means no header click, as when UpdateInfo re-sorts.
                if (goodsIndex != -1)
                {
                    SelectedColumnGoodsIndex = goodsIndex;
                    _selectColumn[goodsIndex].SetActive(true);
                }
                else
                {
                    _selectColumn[SelectedColumnGoodsIndex].SetActive(true);
                }

                List<EconomyContentItem> first = new List<EconomyContentItem>();
                List<EconomyContentItem> last = new List<EconomyContentItem>();
                // Only visited towns are sorted by price; unvisited ones keep their prior relative
                // order at the end.
                foreach (EconomyContentItem contentItem in _economyContentItemList)
                {
                    if (contentItem.town.IsVisited)
                    {
                        first.Add(contentItem);
                    }
                    else
                    {
                        last.Add(contentItem);
                    }
                }
                first.Sort(EconomyContentItem.ComparisonByPrice);
                foreach (EconomyContentItem contentItem in last)
                {
                    first.Add(contentItem);
                }

                // Refilled in place because FillTable reads this list.
                _economyContentItemList.Clear();
                for (int i = 0, cnt = first.Count; i < cnt; i++)
                {
                    _economyContentItemList.Add(first[i]);
                }
                break;
        }

        FillTable();
    }

    #region Localize
    /// <summary>
    /// Update events and language changes both rebuild the whole table through UpdateInfo.
    /// </summary>
    public void LocalizationChanged()
    {
        UpdateInfo();
    }
    #endregion

    #region Update
    public void OnEventUpdate()
    {
        UpdateInfo();
    }

    [UsedImplicitly]
    private void OnDestroy()
    {
        LocalizationHelper.UnregisterLocalized(this);

        // The update unsubscribe runs only while UIManager is alive.
        if (UIManager.IsAlive)
        {
            UIManager.instance.UnSubscribeForUpdate(this);
        }
    }
    #endregion
}
