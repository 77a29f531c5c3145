/*
 * A serializable pairing of a single-bit tactical point kind with a priority.
 * SkillTacticalPointPriorities.Init stores the priority at the kind's bit index.
 */
using System;
using UnityEngine;

[Serializable]
public class TacticalPointKindPriorityPair
{
    public ETacticalPointKind tacticalPointKind;
    public int priority;

    public TacticalPointKindPriorityPair()
    {
    }

    public TacticalPointKindPriorityPair(ETacticalPointKind tacticalPointKind, int priority)
    {
        this.tacticalPointKind = tacticalPointKind;
        this.priority = priority;
    }
}
