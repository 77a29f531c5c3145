/*
 * Serializable list of HistoryEventContext.NPCItem with only an empty constructor.
 */
using System;
using UnityEngine;

#pragma warning disable 693

[Serializable]
public class NPCItemFList : FancyList<HistoryEventContext.NPCItem>
{
    public NPCItemFList()
    {
    }
}

#pragma warning restore 693
