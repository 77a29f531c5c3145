/*
 * Shows the history events as a collapsible list, newest first. Init copies the manager's list in
 * reverse into ItemContent entries and opens the one whose strGuid matches the argument. FillTable
 * then builds one row per entry plus a trailing spacer. Open state lives in ItemContent, while
 * ItemView only builds rows. Clicking a row toggles its entry and FillTable destroys and rebuilds
 * every row, so open states survive each rebuild.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class NUHistoryEventLog : NUBaseComponent
{
    /// <summary>
    /// Per-event state that is kept across table rebuilds.
    /// </summary>
    public class ItemContent
    {
        public HistoryEvent HistoryEvent { get; private set; }
        public bool IsOpen { get; set; }

        public ItemContent(HistoryEvent historyEvent)
        {
            HistoryEvent = historyEvent;
        }
    }

    public class ItemView
    {
        public Text txtCaption;
        public GameObject descriptionRoot;
        public Text txtDescription;

        public ItemView(NUHistoryEventLog component)
        {
            // Spacer row appended after all event rows.
            Transform trSpace = GameObject.Instantiate(component.spaceGo).transform;
            trSpace.SetParent(component.rootTable, false);
            trSpace.localScale = Vector3.one;
        }

        public ItemView(ItemContent content, NUHistoryEventLog component)
        {
            Transform transform = GameObject.Instantiate(component.itemTemplateGo).transform;
            transform.SetParent(component.rootTable, false);
            transform.localScale = Vector3.one;

            // The template must contain these child paths. The header shows the open or closed
            // arrow, the event icon, the colored start date and the upper-cased caption.
            Image img = transform.FindChild("panelHeader/imgArrow").GetComponent<Image>();
            img.sprite = content.IsOpen ? component.imgOpen : component.imgClose;

            HistoryEvent hEvent = content.HistoryEvent;

            img = transform.FindChild("panelHeader/panelIcon/imgIcon").GetComponent<Image>();
            img.sprite = hEvent.Icon;

            Text captionTxt = transform.FindChild("panelHeader/txtDate").GetComponent<Text>();
            StringBuilder sbDate = new StringBuilder();
            sbDate.Append(UIHelper.DateToString(hEvent.StartDate).SetColor(UIHelper.ClrHighlight));
            captionTxt.text = sbDate.ToString().SetColor(UIHelper.ClrHighlight);
            captionTxt = transform.FindChild("panelHeader/txtCaption").GetComponent<Text>();
            captionTxt.text = hEvent.CaptionForDialog.ToUpper();

            // Closed rows hide the whole content panel; only open rows fill in the description.
            if (content.IsOpen)
                FillDescription(hEvent, transform.FindChild("panelContent/panelDescription"));
            else
            {
                transform.FindChild("panelContent").gameObject.SetActive(false);
            }
            Button btn = transform.GetComponent<Button>();
            // A fresh click event drops any listeners that came with the template before the
            // toggle is added.
            btn.onClick = new Button.ButtonClickedEvent();
            btn.onClick.AddListener(()=>
                {
                    content.IsOpen = !content.IsOpen;
                    // Toggling rebuilds the whole table, which destroys this row and creates a new
                    // one with the other arrow sprite.
                    component.FillTable();
                });
        }

        private void FillDescription(HistoryEvent ev, Transform tr)
        {
            Text captionTxt = tr.FindChild("txtDescription").GetComponent<Text>();
            StringBuilder sb = new StringBuilder();
            // Auction events leave out Description. FutureEffectToHistory is appended only when it
            // differs ordinally from Description, after a blank line for non-auction events. So a
            // non-auction event with Description 'A' and effect 'B' gives 'A', a blank line, then
            // 'B'. An auction event with the same pair gives just 'B'.
            if (ev.Type != EHistoryEventType.Auction)
            {
                sb.Append(ev.Description);
            }
            if (string.CompareOrdinal(ev.FutureEffectToHistory, ev.Description) != 0)
            {
                if (ev.Type != EHistoryEventType.Auction)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                }
                sb.Append(ev.FutureEffectToHistory);
            }
            captionTxt.text = sb.ToString();
        }
    }

    public GameObject itemTemplateGo;
    public GameObject emptyTableCaptionGo;
    public GameObject spaceGo;
    public Transform rootTable;
    public Text txtEmptyTable;
    public Sprite imgClose;
    public Sprite imgOpen;

    private readonly List<ItemContent> itemList = new List<ItemContent>();
    private readonly List<ItemView> viewList = new List<ItemView>();

    public void Init(string strGuid = "")
    {
        txtEmptyTable.text = "No Events".Localize();

        itemList.Clear();

        List<HistoryEvent> eventList = new List<HistoryEvent>();
        HistoryEvent[] list = Game.historyEventManager.HistoryEventListForUI;

        foreach (HistoryEvent historyEvent in list)
        {
            eventList.Add(historyEvent);
        }
        // The list is reversed so the last event in the manager's list is shown first.
        eventList.Reverse();

        // Shows or hides the empty-table caption depending on the event count.
        if (IsTableEmpty(eventList))
            return;

        foreach (HistoryEvent item in eventList)
        {
            ItemContent itemContent = new ItemContent(item);
            if (itemContent.HistoryEvent.strGuid == strGuid)
            {
                itemContent.IsOpen = true;
            }
            itemList.Add(itemContent);
        }

        FillTable();
    }

    private void FillTable()
    {
        // Old rows are destroyed and recreated from itemList on every call.
        viewList.Clear();
        rootTable.DeleteAllChildren();
        foreach (ItemContent item in itemList)
        {
            viewList.Add(new ItemView(item, this));
        }
        viewList.Add(new ItemView(this));
    }

    private bool IsTableEmpty(ICollection<HistoryEvent> eventList)
    {
        if (eventList.Count > 0)
        {
            emptyTableCaptionGo.SetActive(false);
            return false;
        }

        emptyTableCaptionGo.SetActive(true);
        return false;
    }
}
