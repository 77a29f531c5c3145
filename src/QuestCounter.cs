/*
 * Serializable quest counter holding its current value, the size of its last change, an increment
 * step, a target and a day-based increment interval. The copy constructor copies every field.
 * QuestCounterRef points at a counter by GUID. A string beginning with "@" is read as a counter
 * name and resolved through the quest manager's counters.
 */
using System;
using UnityEngine;

[System.Serializable]
public class QuestCounter {

    [HideInInspector]
    public string name;
    public int counter = 0;

    [HideInInspector]
    public int lastChange = 0; //< counter was last changed by this value. 
    public int increment;
    public int targetValue;

    public float incrementEveryDays = 0.0f;

    [HideInInspector]
    public float incrementLastDay;

    public QuestCounter() {

    }

    /// <summary>
    /// Reads from other without a null check.
    /// </summary>
    public QuestCounter( QuestCounter other ) {
        name = other.name;
        counter = other.counter;
        lastChange = other.lastChange;
        increment = other.increment;
        targetValue = other.targetValue;
        incrementEveryDays = other.incrementEveryDays;
        incrementLastDay = other.incrementLastDay;
    }
}

[System.Serializable]
public class QuestCounterRef : GuidRef<QuestCounter> {

    public QuestCounterRef() {
    }

    public QuestCounterRef( QuestCounterRef other ) : base(other) { // copy constructor
    }

    public QuestCounterRef( string cId ) : base( cId ) {
        // The name lookup takes the first counter whose name matches. If none matches, strGuid is
        // left as it was.
        if ( cId.StartsWith( "@" )) {
            cId = cId.Substring(1);
            foreach ( var pair in Game.questManager.QuestCounters() ) {   // find a guid
                if ( pair.Value.name == cId ) {
                    strGuid = pair.Key.Id;
                    break;
                }
            }
        }
    }
}
