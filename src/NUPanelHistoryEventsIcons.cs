/*
 * Keeps a row of clickable history-event icons in sync with a town's history event list, either
 * inside the station or floating on the world map. It is a plain object, so its owner must call
 * Update with a position and finally Destroy. Icons are created for new event guids and destroyed
 * for guids that have gone. Their tooltips are refreshed once per game day and on language change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class NUPanelHistoryEventsIcons : ILocalized
{
  private WorldMapTown _town;
  private readonly Transform _rootGO;
  private readonly Transform _rootTable;
  private readonly bool _isShowInStation;
  private readonly List<NUPanelHistoryEventsIcons.NUHistoryEventIcon> _uiItemList = new List<NUPanelHistoryEventsIcons.NUHistoryEventIcon>();
  private DateTime _lastUpdateDateTime;

  /// <summary>
  /// The station variant attaches to the scene object named "historyEventsIconsRoot" and uses its
  /// own root as the icon table. The map variant sits under NUWorldMapRoot with its table at
  /// "Main/Panel".
  /// </summary>
  public NUPanelHistoryEventsIcons(WorldMapTown town, bool IntoStation = false)
  {
    SpecialModifiersGUIContext context = BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context;
    if (IntoStation)
    {
      this._rootGO = GameObject.Instantiate<GameObject>(context.PrefTownHistoryEventPanelIntoStation).transform;
      this._rootGO.transform.SetParent(GameObject.Find("historyEventsIconsRoot").transform, false);
      this._rootGO.transform.localPosition = Vector3.zero;
      this._rootGO.transform.localScale = Vector3.one;
      this._rootTable = this._rootGO.transform;
      this._isShowInStation = true;
    }
    else
    {
      this._rootGO = GameObject.Instantiate<GameObject>(context.PrefTownHistoryEventPanel).transform;
      this._rootGO.transform.SetParent(UIManager.instance.NUWorldMapRoot, false);
      this._rootTable = this._rootGO.transform.FindChild("Main/Panel");
    }
    this._town = town;
    LocalizationHelper.RegisterLocalized(this);
    if (!IntoStation)
      return;
    // Marking the town dirty makes the first Update build the icons.
    town.IsDirty = true;
  }

  public void Show(bool flag = true)
  {
    if (this._rootGO.gameObject.activeSelf == flag)
      return;
    this._rootGO.gameObject.SetActive(flag);
  }

  /// <summary>
  /// In the station, the town is looked up again from the player's node on every call. On the map,
  /// the root is moved only when the squared offset exceeds the tolerance.
  /// </summary>
  public void Update(Vector3 pos)
  {
    if (this._isShowInStation)
      this._town = Game.wmNodeManager.GetTown(Game.player.CurrentNodeId);
    else if (Vector3.SqrMagnitude(this._rootGO.position - pos) > DefaultConstants.SqrDistanceTollerance)
      this._rootGO.position = pos;
    // Compares dates only, so the tooltips refresh at most once per game day. The default field
    // value makes the first call refresh.
    if (this._lastUpdateDateTime.Date < Game.timeLine.Date.Date)
    {
      this._lastUpdateDateTime = Game.timeLine.Date;
      int i = 0;
      for (int count = this._uiItemList.Count; i < count; ++i)
        this._uiItemList[i].UpdateTooltip();
    }
    // The icon list is rebuilt only while the town is flagged dirty.
    if (this._town == null || !this._town.IsDirty)
      return;
    List<string> historyEventList = this._town.historyEventList;
    int eventIndex = 0;
    for (int count = historyEventList.Count; eventIndex < count; ++eventIndex)
    {
      string sguid = historyEventList[eventIndex];
      if (this._uiItemList.FindIndex(x => x.sguid == sguid) == -1)
      {
        NUPanelHistoryEventsIcons.NUHistoryEventIcon historyEventIcon = NUPanelHistoryEventsIcons.NUHistoryEventIcon.Create(this._rootTable, sguid);
        if (historyEventIcon != null)
          this._uiItemList.Add(historyEventIcon);
      }
    }
    // Removals are collected first so that _uiItemList is not changed while it is being indexed.
    List<NUPanelHistoryEventsIcons.NUHistoryEventIcon> removedIcons = new List<NUPanelHistoryEventsIcons.NUHistoryEventIcon>();
    int iconIndex = 0;
    for (int count = this._uiItemList.Count; iconIndex < count; ++iconIndex)
    {
      NUPanelHistoryEventsIcons.NUHistoryEventIcon uiItem = this._uiItemList[iconIndex];
      if (historyEventList.FindIndex(x => x == uiItem.sguid) == -1)
        removedIcons.Add(uiItem);
    }
    int removedIndex = 0;
    for (int count = removedIcons.Count; removedIndex < count; ++removedIndex)
    {
      this._uiItemList.Remove(removedIcons[removedIndex]);
      removedIcons[removedIndex].Clear();
    }
    // The whole panel is hidden when the town has no icons.
    this._rootGO.gameObject.SetActive(this._uiItemList.Count != 0);
  }

  public void LocalizationChanged()
  {
    foreach (NUPanelHistoryEventsIcons.NUHistoryEventIcon uiItem in this._uiItemList)
      uiItem.UpdateTooltip();
  }

  public void Destroy()
  {
    if (this._rootGO != null)
      UnityEngine.Object.Destroy(this._rootGO.gameObject);
    LocalizationHelper.UnregisterLocalized(this);
  }

  private class NUHistoryEventIcon
  {
    public readonly string sguid;
    private readonly GameObject _rootGO;
    private NUToolTip _toolTip;

    private NUHistoryEventIcon(Transform parent, HistoryEvent historyEvent)
    {
      this.sguid = historyEvent.strGuid;
      this._rootGO = GameObject.Instantiate<GameObject>(BaseSpecialModifiers<SpecialModifiersGUI, SpecialModifiersGUIHolder, SpecialModifiersGUIContext>.Context.PrefHistoryEventIcon);
      this._rootGO.name = "item";
      this._rootGO.transform.SetParent(parent, false);
      this._rootGO.transform.localScale = Vector3.one;
      Image icon = this._rootGO.transform.FindChild("img").GetComponent<Image>();
      Image background = this._rootGO.transform.FindChild("imgBack").GetComponent<Image>();
      background.color = UIHelper.clrNegativeDarkBG;
      icon.sprite = historyEvent.Icon;
      background.color = historyEvent.Color;
      Button button = this._rootGO.AddComponent<Button>();
      // Auction events open the auction dialog, and only if the auction still exists. Other events
      // open the journal at that event.
      button.onClick.AddListener(() =>
      {
        if (historyEvent.Type == EHistoryEventType.Auction)
        {
          AuctionBase auctionByGuid = Game.economyManager.auctionManager.GetAuctionByGuid(historyEvent.strGuid);
          if (auctionByGuid == null)
            return;
          UIManager.instance.AuctionSmallDialog.Show(true, auctionByGuid);
        }
        else
          UIManager.instance.JournalDialog.ShowSelectedHistoryEvent(historyEvent.strGuid);
      });
      this.UpdateTooltip();
    }

    public void Clear()
    {
      UnityEngine.Object.Destroy(this._rootGO);
    }

    /// <summary>
    /// Returns null when no history event has that guid, so no icon is made.
    /// </summary>
    public static NUPanelHistoryEventsIcons.NUHistoryEventIcon Create(Transform parent, string guid)
    {
      HistoryEvent historyEventByGuid = Game.historyEventManager.GetHistoryEventByGuid(guid);
      return historyEventByGuid == null ? null : new NUPanelHistoryEventsIcons.NUHistoryEventIcon(parent, historyEventByGuid);
    }

    public void UpdateTooltip()
    {
      HistoryEvent historyEventByGuid = Game.historyEventManager.GetHistoryEventByGuid(this.sguid);
      if (historyEventByGuid == null)
        return;
      // The tooltip component is added on the first refresh that finds the event.
      if (this._toolTip == null)
        this._toolTip = this._rootGO.AddComponent<NUToolTip>();
      this._toolTip.text = historyEventByGuid.ToolTipText;
    }
  }
}
