/*
 * Serializable record of one event's changeable runtime state, which the manager saves per event
 * and matches back by strGuid on load. The constructor reads each value from a HistoryEvent. It
 * builds a new list for the town ids, plus new WantedInfo and QuestCheckList objects, from the
 * event's values.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using Container = System.Int32;

[Serializable]
public class HistoryEventModifiersContext
{
    public bool isReviewed;

    public bool isShow;

    public string strGuid;

    public string companyName;

    public float priceStart;

    public int gameLevel;

    public HistoryEvent.EState state;

    public HistoryEvent.ECreatedType createdType;

    public HistoryEvent.WantedInfo wantedInfo;

    public EventPanelItemState panelState;

    // id for each town
    public List<Container> townIdList;

    public QuestCheckList finishCondition;

    public HistoryEventModifiersContext()
    {
    }

    public HistoryEventModifiersContext(HistoryEvent historyEvent)
    {
        strGuid = historyEvent.strGuid;

        state = historyEvent.State;
        createdType = historyEvent.CreatedType;

        wantedInfo = new HistoryEvent.WantedInfo(historyEvent.Wanted);

        isReviewed = historyEvent.IsReviewed;
        townIdList = new List<Container>(historyEvent.TownIdList);
        panelState = historyEvent.PanelState;
        isShow = historyEvent.IsShow;

        companyName = historyEvent.CompanyName;
        priceStart = historyEvent.PriceStart;

        gameLevel = historyEvent.GameLevel;
        finishCondition = new QuestCheckList(historyEvent.finishCondition);
    }

    /// <summary>
    /// Shows only the guid when the record is printed or inspected.
    /// </summary>
    public override string ToString()
    {
        return strGuid;
    }
}
