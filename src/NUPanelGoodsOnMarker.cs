/*
 * Shows a slide-out market panel that lists every known town's quantity, buy price and sell price
 * for one selected goods type. FillContent rebuilds a ContentItem per town and binds a fixed set
 * of row views found in the prefab. SetSortType refreshes the items, orders them and copies them
 * into the rows. Two timers animate the panel: one fades the whole panel in or out, the other
 * slides the inner panel horizontally. The selected goods type and sort order are static, so every
 * instance shares them and they survive between openings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class NUPanelGoodsOnMarker : NUBaseObject, IEventUpdateable, ILocalized
{
  /// <summary>
  /// X offset at which the inner panel is pushed off to the side when closed; Update slides between
  /// this value and 0.
  /// </summary>
  private const int posHide = 760;
  private const int posY = 520;
  public GameObject buttonsTableRootGo;
  public GameObject rootGo;
  public GameObject selectGoodsPanelGo;
  public GameObject lineRootGo;
  public CanvasGroup canvasGroup;
  public CanvasGroup canvasGroupInternalPanel;
  public NUToolTip toolTipSortByDistance;
  public NUToolTip toolTipSortByTownName;
  public NUToolTip toolTipSortByQuantity;
  public NUToolTip toolTipSortByBuyPrice;
  public NUToolTip toolTipSortBySellPrice;
  public Image[] goodsButtonArray;
  public Image[] sortButtonArray;
  public Image goodsImg;
  public Image buttonHide;
  public Sprite buttonSelected;
  public Sprite buttonDiselected;
  public Sprite buttonHideRight;
  public Sprite buttonHideLeft;
  public Sprite imgArrowUp;
  public Sprite imgArrowDown;
  public Image heroImage;
  public Text goodsCaption;
  public Text txtWeight;
  public RectTransform rectTransform;
  public Color producedColor;
  public Color consumedColor;
  /// <summary>
  /// Shared with ContentItem and ViewItem, which read it to decide which economy entry to show; its
  /// integer value also indexes goodsButtonArray.
  /// </summary>
  public static EEconomyGoodsType selectedGoodsType = EEconomyGoodsType.Cotton;
  private static NUPanelGoodsOnMarker.ESortType _sortType;
  private readonly Timer _timerShowHide;
  private readonly Timer _timerShowHideInternalPanel;
  private NUPanelGoodsOnMarker.EState _showState;
  private NUPanelGoodsOnMarker.EOpenState _openState;
  private List<NUPanelGoodsOnMarker.ContentItem> _contentItemList;
  private List<NUPanelGoodsOnMarker.ViewItem> _viewItemList;

  public NUPanelGoodsOnMarker()
  {
    // OnTimer is the callback that finishes a fade, and OnTimerOpenPanel is the callback that
    // finishes a slide; both timers are built with 0.3.
    this._timerShowHide = new Timer(0.3f, new Action(this.OnTimer));
    this._timerShowHideInternalPanel = new Timer(0.3f, new Action(this.OnTimerOpenPanel));
    this._showState = NUPanelGoodsOnMarker.EState.Hide;
  }

  public bool IsRealTown { get; set; }

  /// <summary>
  /// Creates the panel from the GUI prefab under NURoot with its content root inactive, so nothing
  /// is visible until Show(true) is called.
  /// </summary>
  public static NUPanelGoodsOnMarker Create()
  {
    GameObject panelObject = GameObject.Instantiate<GameObject>(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.PrefPanelGoodsOnMarket);
    panelObject.transform.SetParent(UIManager.instance.NURoot, false);
    NUPanelGoodsOnMarker panel = panelObject.GetComponent<NUPanelGoodsOnMarker>();
    panel.rootGo.SetActive(false);
    return panel;
  }

  [UsedImplicitly]
  private void Awake()
  {
    UIManager.instance.SubscribeForUpdate(this);
    LocalizationHelper.RegisterLocalized(this);
  }

  /// <summary>
  /// Rebuilds all state on every refresh: one ContentItem per non-null town, then row views found
  /// by name, then the goods buttons; SelectGoods needs both lists already built.
  /// </summary>
  private void FillContent()
  {
    this._contentItemList = new List<NUPanelGoodsOnMarker.ContentItem>();
    foreach (WorldMapTown town in Game.wmNodeManager.TownList)
    {
      if (town != null)
        this._contentItemList.Add(new NUPanelGoodsOnMarker.ContentItem(town));
    }
    this._viewItemList = new List<NUPanelGoodsOnMarker.ViewItem>();
    // Row views are found by the names "lineItem (0)", "lineItem (1)" and so on, stopping at the
    // first missing index, so the rows must be numbered without gaps.
    for (int index = 0; this.lineRootGo.transform.FindChild("lineItem (" + index + ")") != null; ++index)
      this._viewItemList.Add(new NUPanelGoodsOnMarker.ViewItem(this.lineRootGo.transform.FindChild("lineItem (" + index + ")").gameObject));
    this.SelectGoods(NUPanelGoodsOnMarker.selectedGoodsType);
    Button[] goodsButtons = this.buttonsTableRootGo.GetComponentsInChildren<Button>();
    int goodsIndex = 0;
    int buttonIndex = 0;
    for (int count = ArrayHelper.Count<Button>(goodsButtons); buttonIndex < count; ++buttonIndex)
    {
      // A button's position among the children decides its goods type: the third button (index 2)
      // selects enum value 2. goodsIndex always equals buttonIndex.
      EEconomyGoodsType goodsType = (EEconomyGoodsType) goodsIndex;
      Button button = goodsButtons[buttonIndex];
      // Assigning a fresh event drops the listeners from earlier refreshes, so repeated
      // FillContent calls do not stack click handlers.
      button.onClick = new Button.ButtonClickedEvent();
      button.onClick.AddListener(() => this.SelectGoods(goodsType));
      NUToolTip toolTip = button.GetComponent<NUToolTip>();
      toolTip.text = goodsType.ToString().Localize(ELCategory.Items);
      toolTip.isLocalized = true;
      bool allowed = EconomyGoods.AllowedInGame(goodsType);
      button.gameObject.SetActive(allowed);
      ++goodsIndex;
    }
    this.SetProduceIcons();
    // Snaps the inner panel to its resting x for the current open state, without animation.
    this.rectTransform.anchoredPosition = this._openState == NUPanelGoodsOnMarker.EOpenState.Open ? new Vector2(0.0f, posY) : new Vector2(posHide, posY);
  }

  /// <summary>
  /// Sets each goods button's trend arrow for the town the player is in; does nothing when there is
  /// no current town. Button index i reads economy entry i.
  /// </summary>
  private void SetProduceIcons()
  {
    WorldMapTown currentTown = Game.wmNodeManager.CurrentTown;
    if (currentTown == null)
      return;
    int index = 0;
    for (int count = ArrayHelper.Count<Image>(this.goodsButtonArray); index != count; ++index)
    {
      Image arrowImage = this.goodsButtonArray[index].transform.FindChild("imgArrow").GetComponent<Image>();
      if (!(arrowImage == null))
      {
        EconomyGoods economyGoods = currentTown.Economy[index];
        // The arrow is hidden for goods with minor use, or when trading clues are off; otherwise
        // it points up for produced goods and down for consumed ones.
        if (economyGoods.IsMinorUsing || !Game.economyManager.TradingClues)
          arrowImage.gameObject.SetActive(false);
        else
          arrowImage.sprite = economyGoods.IsProduced ? this.imgArrowUp : this.imgArrowDown;
      }
    }
  }

  public void SetParentForHeroImage(Transform t)
  {
    this.heroImage.transform.SetParent(t, false);
    this.heroImage.gameObject.SetActive(true);
  }

  /// <summary>
  /// Completes a fade. A fade-in is fixed at full opacity; any other state ends hidden with the
  /// root deactivated.
  /// </summary>
  private void OnTimer()
  {
    if (this._showState == NUPanelGoodsOnMarker.EState.HideToShow)
    {
      this.canvasGroup.alpha = 1f;
      this._showState = NUPanelGoodsOnMarker.EState.Show;
    }
    else
    {
      this.rootGo.SetActive(false);
      this.canvasGroup.alpha = 0.0f;
      this._showState = NUPanelGoodsOnMarker.EState.Hide;
    }
  }

  /// <summary>
  /// Completes a slide. OpenToClose becomes Close, and every other state becomes Open. The panel is
  /// snapped to its end position and the hide button's arrow is flipped.
  /// </summary>
  private void OnTimerOpenPanel()
  {
    this._openState = this._openState == NUPanelGoodsOnMarker.EOpenState.OpenToClose ? NUPanelGoodsOnMarker.EOpenState.Close : NUPanelGoodsOnMarker.EOpenState.Open;
    this.rectTransform.anchoredPosition = this._openState == NUPanelGoodsOnMarker.EOpenState.Open ? new Vector2(0.0f, posY) : new Vector2(posHide, posY);
    this.buttonHide.sprite = this._openState == NUPanelGoodsOnMarker.EOpenState.Open ? this.buttonHideRight : this.buttonHideLeft;
  }

  /// <summary>
  /// Skipped while the panel is not active in the hierarchy, so a hidden panel does no rebuilding
  /// until it is shown again.
  /// </summary>
  public void UpdateInfo()
  {
    if (!this.gameObject.activeInHierarchy)
      return;
    this.UpdateToolTips();
    this.FillContent();
    // Passing false forces a re-sort and redraw even though the sort type is unchanged.
    this.SetSortType(NUPanelGoodsOnMarker._sortType, false);
  }

  private void UpdateToolTips()
  {
    this.toolTipSortByDistance.text = "Sort by distance".Localize(ELCategory.Tooltip);
    this.toolTipSortByDistance.isLocalized = true;
    this.toolTipSortByTownName.text = "Sort by town name".Localize(ELCategory.Tooltip);
    this.toolTipSortByTownName.isLocalized = true;
    this.toolTipSortByQuantity.text = "Sort by quantity".Localize(ELCategory.Tooltip);
    this.toolTipSortByQuantity.isLocalized = true;
    this.toolTipSortByBuyPrice.text = "Sort by buy price".Localize(ELCategory.Tooltip);
    this.toolTipSortByBuyPrice.isLocalized = true;
    this.toolTipSortBySellPrice.text = "Sort by sell price".Localize(ELCategory.Tooltip);
    this.toolTipSortBySellPrice.isLocalized = true;
  }

  public void LocalizationChanged()
  {
    this.UpdateInfo();
  }

  /// <summary>
  /// Checks activeSelf here, while UpdateInfo also checks activeInHierarchy, so both the panel and
  /// its parents must be active.
  /// </summary>
  public void OnEventUpdate()
  {
    if (!this.gameObject.activeSelf)
      return;
    this.UpdateInfo();
  }

  /// <summary>
  /// Shows the panel only while at a station, unless the debug world-map test flag is set and the
  /// world map switcher is visible. For a real town it is shown only in MarketManager mode and
  /// hidden otherwise.
  /// </summary>
  public void CheckState()
  {
    if (!Game.IsStation)
      return;
    if (BaseSpecialModifiers<SpecialModifiersDebugFlags, SpecialModifiersDebugFlagsHolder, SpecialModifiersDebugFlagsContext>.Context.worldMapTest && WorldMapSwitcher.Instance.IsVisible)
      return;
    bool showState = true;
    if (this.IsRealTown)
      showState = Station.Instance.StationMode == EStationMode.MarketManager;
    this.Show(showState);
  }

  /// <summary>
  /// A hide takes effect at once, with no fade. A show restarts the fade from alpha 0 and rebuilds
  /// the content, but is ignored when the panel is already fully shown.
  /// </summary>
  public override void Show(bool showState = true)
  {
    if (showState && this._showState == NUPanelGoodsOnMarker.EState.Show)
      return;
    if (!showState)
    {
      this._showState = NUPanelGoodsOnMarker.EState.Hide;
      this.rootGo.SetActive(false);
    }
    else
    {
      this._showState = NUPanelGoodsOnMarker.EState.HideToShow;
      this._timerShowHide.Enable = true;
      this.rootGo.SetActive(true);
      this.canvasGroup.alpha = 0.0f;
      this.UpdateInfo();
      // Keeps the current slide x and only resets the vertical position.
      this.rectTransform.anchoredPosition = new Vector2(this.rectTransform.anchoredPosition.x, posY);
    }
  }

  /// <summary>
  /// Drives both animations each frame. During a fade-in, alpha follows the timer progress;
  /// otherwise alpha runs from 1 down to 0.
  /// </summary>
  public void Update()
  {
    float deltaTime = Time.deltaTime;
    this._timerShowHide.Update(deltaTime);
    if (this._timerShowHide.Enable)
    {
      if (this._showState == NUPanelGoodsOnMarker.EState.HideToShow)
        this.canvasGroup.alpha = this._timerShowHide.Progress;
      else
        this.canvasGroup.alpha = 1f - this._timerShowHide.Progress;
    }
    this._timerShowHideInternalPanel.Update(deltaTime);
    if (!this._timerShowHideInternalPanel.Enable)
      return;
    float progress = this._timerShowHideInternalPanel.Progress;
    // While opening, x = 760 × (1 − progress), so at progress 0.25 the panel sits at x 570. While
    // closing, x = 760 × progress.
    this.rectTransform.anchoredPosition = this._openState == NUPanelGoodsOnMarker.EOpenState.CloseToOpen ? new Vector2(posHide * (1f - progress), posY) : new Vector2(posHide * progress, posY);
  }

  /// <summary>
  /// Opens the inner panel at once: CloseToOpen is resolved to Open by OnTimerOpenPanel, with no
  /// slide.
  /// </summary>
  public void OpenPanel()
  {
    this._openState = NUPanelGoodsOnMarker.EOpenState.CloseToOpen;
    this.OnTimerOpenPanel();
  }

  public void OnClickButtonOpenPanel()
  {
    Game.soundManager.PlayUISound(ESoundUI.ShowHidePanel);
    Options.OpenGoodsPanelOnMarket = !Options.OpenGoodsPanelOnMarket;
    // Only Open starts a close. Every other state, including one in the middle of a slide, starts
    // an opening slide.
    this._openState = this._openState == NUPanelGoodsOnMarker.EOpenState.Open ? NUPanelGoodsOnMarker.EOpenState.OpenToClose : NUPanelGoodsOnMarker.EOpenState.CloseToOpen;
    this._timerShowHideInternalPanel.Enable = true;
    UIManager.instance.ToolTipManager.SetPostponedUpdate(0.2f);
  }

  public void OnClickButtonSortByDistance()
  {
    this.SetSortType(NUPanelGoodsOnMarker.ESortType.Distance);
  }

  public void OnClickButtonSortByTownName()
  {
    this.SetSortType(NUPanelGoodsOnMarker.ESortType.TownName);
  }

  public void OnClickButtonSortByQuantity()
  {
    this.SetSortType(NUPanelGoodsOnMarker.ESortType.Quantity);
  }

  public void OnClickButtonSortByBuyPrice()
  {
    this.SetSortType(NUPanelGoodsOnMarker.ESortType.BuyPrice);
  }

  public void OnClickButtonSortBySellPrice()
  {
    this.SetSortType(NUPanelGoodsOnMarker.ESortType.SellPrice);
  }

  /// <summary>
  /// Marks the chosen goods button, then forces a full refresh, because the items' values depend on
  /// selectedGoodsType.
  /// </summary>
  private void SelectGoods(EEconomyGoodsType type)
  {
    NUPanelGoodsOnMarker.selectedGoodsType = type;
    foreach (Image image in this.goodsButtonArray)
      image.sprite = this.buttonDiselected;
    this.goodsButtonArray[(int) type].sprite = this.buttonSelected;
    this.SetSortType(NUPanelGoodsOnMarker._sortType, false);
  }

  /// <summary>
  /// With enableCheck set, choosing the sort already in use does nothing. Refresh order matters:
  /// items are updated first so the comparisons see current values, then sorted, then copied into
  /// the rows.
  /// </summary>
  private void SetSortType(NUPanelGoodsOnMarker.ESortType sortType, bool enableCheck = true)
  {
    if (enableCheck && NUPanelGoodsOnMarker._sortType == sortType)
      return;
    NUPanelGoodsOnMarker._sortType = sortType;
    foreach (Image image in this.sortButtonArray)
      image.sprite = this.buttonDiselected;
    // Sort buttons are indexed by the ESortType value, so the order of sortButtonArray must match
    // the enum.
    this.sortButtonArray[(int) NUPanelGoodsOnMarker._sortType].sprite = this.buttonSelected;
    foreach (NUPanelGoodsOnMarker.ContentItem contentItem in this._contentItemList)
      contentItem.Update();
    this.Sort(NUPanelGoodsOnMarker._sortType);
    // Hidden here and shown again only by the row for the town the player is in, through
    // SetParentForHeroImage.
    this.heroImage.gameObject.SetActive(false);
    int index = 0;
    for (int count = this._viewItemList.Count; index < count; ++index)
      this._viewItemList[index].UpdateContent(this._contentItemList[index]);
    EconomyItemContext economyItemContext = BaseSpecialModifiers<SpecialModifiersEconomy, SpecialModifiersEconomyHolder, SpecialModifiersEconomyContext>.Context.GetEconomyItemContext(NUPanelGoodsOnMarker.selectedGoodsType);
    StringBuilder stringBuilder = new StringBuilder();
    stringBuilder.Append(NUPanelGoodsOnMarker.selectedGoodsType.ToString().Localize(ELCategory.Items));
    this.goodsCaption.text = stringBuilder.ToString();
    // The item mass is divided by 1000 before display: a mass of 2500 shows as "2.5".
    this.txtWeight.text = (economyItemContext.mass / 1000f).ToString(string.Empty) + " " + "tons/pcs".Localize(ELCategory.PhysUnits);
    this.goodsImg.sprite = economyItemContext.icon;
  }

  /// <summary>
  /// Ascending by distance. Distances that AreFloatsEqual treats as equal compare as ties.
  /// </summary>
  private static int ComparisonByDistance(
    NUPanelGoodsOnMarker.ContentItem itemA,
    NUPanelGoodsOnMarker.ContentItem itemB)
  {
    if (MathHelper.AreFloatsEqual(itemA.distance, itemB.distance))
      return 0;
    return itemA.distance > itemB.distance ? 1 : -1;
  }

  private static int ComparisonByName(
    NUPanelGoodsOnMarker.ContentItem itemA,
    NUPanelGoodsOnMarker.ContentItem itemB)
  {
    return string.CompareOrdinal(itemA.TownName, itemB.TownName);
  }

  /// <summary>
  /// Descending: with quantities 5 and 10 the result is 1, so 10 comes first. The buy price
  /// comparison below also sorts descending.
  /// </summary>
  private static int ComparisonByQuantity(
    NUPanelGoodsOnMarker.ContentItem itemA,
    NUPanelGoodsOnMarker.ContentItem itemB)
  {
    if (MathHelper.AreFloatsEqual(itemA.quantity, itemB.quantity))
      return 0;
    return itemA.quantity < itemB.quantity ? 1 : -1;
  }

  private static int ComparisonByBuyPrice(
    NUPanelGoodsOnMarker.ContentItem itemA,
    NUPanelGoodsOnMarker.ContentItem itemB)
  {
    if (MathHelper.AreFloatsEqual(itemA.buyPrice, itemB.buyPrice))
      return 0;
    return itemA.buyPrice < itemB.buyPrice ? 1 : -1;
  }

  /// <summary>
  /// Ascending, so the lowest sell price comes first.
  /// </summary>
  private static int ComparisonBySellPrice(
    NUPanelGoodsOnMarker.ContentItem itemA,
    NUPanelGoodsOnMarker.ContentItem itemB)
  {
    if (MathHelper.AreFloatsEqual(itemA.sellPrice, itemB.sellPrice))
      return 0;
    return itemA.sellPrice > itemB.sellPrice ? 1 : -1;
  }

  /// <summary>
  /// Distance and name sorts reorder the whole list in place. The other sorts order only visited
  /// towns and append unvisited ones in their previous order. Items whose town no longer resolves
  /// are dropped from those other sorts.
  /// </summary>
  private void Sort(NUPanelGoodsOnMarker.ESortType sortType)
  {
    List<NUPanelGoodsOnMarker.ContentItem> sortedItems = new List<NUPanelGoodsOnMarker.ContentItem>();
    List<NUPanelGoodsOnMarker.ContentItem> unvisitedItems = new List<NUPanelGoodsOnMarker.ContentItem>();
    if (sortType == NUPanelGoodsOnMarker.ESortType.TownName || sortType == NUPanelGoodsOnMarker.ESortType.Distance)
    {
      sortedItems = this._contentItemList;
    }
    else
    {
      foreach (NUPanelGoodsOnMarker.ContentItem contentItem in this._contentItemList)
      {
        WorldMapTown town = contentItem.Town;
        if (town != null)
        {
          if (town.IsVisited)
            sortedItems.Add(contentItem);
          else
            unvisitedItems.Add(contentItem);
        }
      }
    }
    switch (sortType)
    {
      case NUPanelGoodsOnMarker.ESortType.Distance:
        sortedItems.Sort(new Comparison<NUPanelGoodsOnMarker.ContentItem>(NUPanelGoodsOnMarker.ComparisonByDistance));
        break;
      case NUPanelGoodsOnMarker.ESortType.TownName:
        sortedItems.Sort(new Comparison<NUPanelGoodsOnMarker.ContentItem>(NUPanelGoodsOnMarker.ComparisonByName));
        break;
      case NUPanelGoodsOnMarker.ESortType.Quantity:
        sortedItems.Sort(new Comparison<NUPanelGoodsOnMarker.ContentItem>(NUPanelGoodsOnMarker.ComparisonByQuantity));
        break;
      case NUPanelGoodsOnMarker.ESortType.BuyPrice:
        sortedItems.Sort(new Comparison<NUPanelGoodsOnMarker.ContentItem>(NUPanelGoodsOnMarker.ComparisonByBuyPrice));
        break;
      case NUPanelGoodsOnMarker.ESortType.SellPrice:
        sortedItems.Sort(new Comparison<NUPanelGoodsOnMarker.ContentItem>(NUPanelGoodsOnMarker.ComparisonBySellPrice));
        break;
    }
    this._contentItemList = sortedItems;
    foreach (NUPanelGoodsOnMarker.ContentItem contentItem in unvisitedItems)
      this._contentItemList.Add(contentItem);
  }

  /// <summary>
  /// Localization is always unregistered. The update subscription is removed only while UIManager
  /// is still alive.
  /// </summary>
  [UsedImplicitly]
  private void OnDestroy()
  {
    LocalizationHelper.UnregisterLocalized(this);
    if (!UIManager.IsAlive)
      return;
    UIManager.instance.UnSubscribeForUpdate(this);
  }

  private enum EState
  {
    Hide,
    HideToShow,
    Show,
  }

  /// <summary>
  /// Values double as indices into sortButtonArray.
  /// </summary>
  public enum ESortType
  {
    Distance,
    TownName,
    Quantity,
    BuyPrice,
    SellPrice,
  }

  /// <summary>
  /// Holds one town's cached values for the selected goods. The town is stored by id and looked up
  /// again on every access, so it can become null if the lookup fails.
  /// </summary>
  private class ContentItem
  {
    public float distance;
    public int quantity;
    public int buyPrice;
    public int sellPrice;
    public string toolTipText;
    private bool _hasSubscription;
    private readonly int _townId;

    public ContentItem(WorldMapTown town)
    {
      this._townId = town.ParentId;
      this.Update();
    }

    public WorldMapTown Town
    {
      get
      {
        return Game.wmNodeManager.GetTown(this._townId);
      }
    }

    public string TownName
    {
      get
      {
        WorldMapTown town = this.Town;
        if (town == null)
          return string.Empty;
        return town.Name.Localize(ELCategory.Name);
      }
    }

    /// <summary>
    /// Refreshes the distance and values for the selected goods. Does nothing when the town no
    /// longer resolves.
    /// </summary>
    public void Update()
    {
      WorldMapTown town = this.Town;
      if (town == null)
        return;
      // Distance is measured from the last visited town in miles and converted to kilometres for
      // metric display: 10 miles becomes 16.09344.
      this.distance = WorldMap.GetDistanceBetweenTownsInMiles(Game.wmNodeManager.LastVisitedTownId, town.ParentId);
      if (Options.UnitsSystem == EUnitsSystem.Metric)
        this.distance *= 1.609344f;
      Economy economy = town.Economy;
      this._hasSubscription = economy.HasSubscription;
      // Live prices are used with a subscription or for the current town. Otherwise the cached
      // goods are used, falling back to the live entry when there is no cache. Prices are
      // truncated to int.
      if (this._hasSubscription || town.ParentId == Game.player.CurrentNodeId)
      {
        EconomyGoods economyGoods = economy[(int) NUPanelGoodsOnMarker.selectedGoodsType];
        this.buyPrice = (int) economyGoods.BuyPrice;
        this.sellPrice = (int) economyGoods.SellPrice;
        this.quantity = economyGoods.Quantity;
      }
      else
      {
        EconomyGoods economyGoods = economy.GetCachedGoods(NUPanelGoodsOnMarker.selectedGoodsType) ?? economy[(int) NUPanelGoodsOnMarker.selectedGoodsType];
        this.buyPrice = (int) economyGoods.BuyPrice;
        this.sellPrice = (int) economyGoods.SellPrice;
        this.quantity = economyGoods.Quantity;
      }
      // The subscription tooltip appears only for visited towns, other than the current one, that
      // lack a subscription.
      bool showSubscriptionToolTip = !this._hasSubscription;
      if (town.ParentId == Game.player.CurrentNodeId || !town.IsVisited)
        showSubscriptionToolTip = false;
      this.toolTipText = showSubscriptionToolTip ? economy.SubscriptionToolTipText : string.Empty;
    }

    /// <summary>
    /// Returns the raw name, while TownName returns the localized one.
    /// </summary>
    public override string ToString()
    {
      WorldMapTown town = this.Town;
      if (town == null)
        return string.Empty;
      return town.Name;
    }
  }

  /// <summary>
  /// Binds one prefab row by fixed child paths. Renaming a child in the prefab breaks the lookup.
  /// </summary>
  private class ViewItem
  {
    private readonly Text txtDistance;
    private readonly Image imgFraction;
    private readonly Text txtTownName;
    private readonly Image imgContraband;
    private readonly Image imgClock;
    private readonly Text txtQuantity;
    private readonly Text txtPriceBuy;
    private readonly Text txtPriceSell;
    private readonly NUToolTip clockToolTip;

    public ViewItem(GameObject go)
    {
      Transform transform = go.transform;
      this.txtDistance = transform.FindChild("distance/txtDistance").GetComponent<Text>();
      this.imgFraction = transform.FindChild("town/img").GetComponent<Image>();
      this.txtTownName = transform.FindChild("town/txtTown").GetComponent<Text>();
      this.imgClock = transform.FindChild("town/imgClock").GetComponent<Image>();
      this.clockToolTip = transform.FindChild("town/panelToolTip").GetComponent<NUToolTip>();
      this.imgContraband = transform.FindChild("goods/imgContraband").GetComponent<Image>();
      this.txtQuantity = transform.FindChild("goods/txtQuantity").GetComponent<Text>();
      this.txtPriceBuy = transform.FindChild("goods/txtPriceBuy").GetComponent<Text>();
      this.txtPriceSell = transform.FindChild("goods/txtPriceSell").GetComponent<Text>();
      this.clockToolTip.isLocalized = true;
    }

    /// <summary>
    /// Renders one item, applying overrides in order: greyed values when a tooltip exists, a blank
    /// distance plus the hero image for the current town, dashes for unvisited towns. The
    /// contraband flag is read from the live economy.
    /// </summary>
    public void UpdateContent(NUPanelGoodsOnMarker.ContentItem content)
    {
      WorldMapTown town = content.Town;
      if (town == null)
        return;
      EconomyGoods economyGoods = town.Economy[(int) NUPanelGoodsOnMarker.selectedGoodsType];
      this.txtDistance.text = content.distance.ToString("0");
      this.imgFraction.sprite = town.government.Org.Icon;
      this.txtTownName.text = content.TownName;
      this.txtQuantity.text = content.quantity.ToString(string.Empty);
      this.txtPriceBuy.text = UIHelper.MoneyToString(content.buyPrice, true, false, false);
      this.txtPriceSell.text = UIHelper.MoneyToString(content.sellPrice, true, false, false);
      if (string.IsNullOrEmpty(content.toolTipText))
      {
        this.clockToolTip.enabled = false;
        this.imgClock.gameObject.SetActive(false);
      }
      else
      {
        this.clockToolTip.enabled = true;
        this.clockToolTip.text = content.toolTipText;
        this.imgClock.gameObject.SetActive(true);
        this.txtQuantity.text = this.txtQuantity.text.SetColor(UIHelper.clrDarkGray);
        this.txtPriceBuy.text = this.txtPriceBuy.text.SetColor(UIHelper.clrDarkGray);
        this.txtPriceSell.text = this.txtPriceSell.text.SetColor(UIHelper.clrDarkGray);
      }
      bool isCurrentTown = town.Economy.Town.ParentId == Game.player.CurrentNodeId;
      if (isCurrentTown)
      {
        this.txtDistance.text = string.Empty;
        UIManager.instance.MarketGoodsPanel.SetParentForHeroImage(this.txtDistance.transform);
      }
      if (!town.IsVisited)
      {
        this.txtQuantity.text =  "-";
        this.txtPriceBuy.text =  "-";
        this.txtPriceSell.text =  "-";
        this.imgClock.gameObject.SetActive(false);
      }
      this.imgContraband.gameObject.SetActive(economyGoods.isContraband);
    }
  }

  /// <summary>
  /// Close and Open are resting states; the other two mark a slide in progress.
  /// </summary>
  private enum EOpenState
  {
    Close,
    CloseToOpen,
    Open,
    OpenToClose,
  }
}
