/*
 * Serializable Quest list; a base Clone call returns FancyList<Quest>, not this type.
 */
using System;

#pragma warning disable 693

[Serializable]
public class QuestFList : FancyList<Quest>
{
    public QuestFList() { }
}
#pragma warning restore 693
