/*
 * Serializable settings for ConstructionProgress: which quest counters to read, how to combine
 * them and the ordered stage objects to switch between. Both constructors leave the lists
 * non-null. The copy constructor builds new lists holding the same elements, so adding or removing
 * entries on the copy leaves the source lists unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ConstructionProgressData {
    public enum EProgressCombiation {
        TotalByPartsCount,
        Total,
        Medium,
        Multiply,
    }

    public List<QuestCounterRef> counters;
    public EProgressCombiation combination;
    public List<GameObject> parts;

    public ConstructionProgressData() {
        counters = new List<QuestCounterRef>();
        parts = new List<GameObject>();
    }

    public ConstructionProgressData( ConstructionProgressData other ) {
        counters = new List<QuestCounterRef>( other.counters );
        combination = other.combination;
        parts = new List<GameObject>( other.parts );
    }
}
