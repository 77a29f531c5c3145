using System.Collections.Generic;
using UnityEngine;

public class QuestHolder : MonoBehaviour, ISerializationCallbackReceiver {

    public QuestManager.Options options;

    public List<QHolder> questPrefabs;

    public List<QTHolder> templatePrefabs;

    [System.Serializable]
    public class InitialQuestCounter {
        [HideInInspector]
        public string name;
        public GuidContext guidRef;
        public QuestCounter questCounter;
    }

    public List<InitialQuestCounter> questCounters;

    /// <summary>
    /// Resets at most one duplicated GUID per call; later duplicates wait for the next
    /// serialization callback.
    /// </summary>
    void _checkAndFixGuids() {
        HashSet<string> uniqGuids = new HashSet<string>();    // For faster performance.
        foreach ( var qc in questCounters ) {
            if ( uniqGuids.Contains( qc.guidRef.strGuid ) ) {
                Debug.Log( "<color=blue>QuestCounter " + qc.name + " has duplicated GUID, fixed</color>" );
                qc.guidRef.Reset();
                break;
            } else
                uniqGuids.Add( qc.guidRef.strGuid );
        }
    }

    // #below prevents of changing GUID when cloning existed objects. Due to Unidy clone contain same GUID the clone object will be invalid 
    public void OnBeforeSerialize() {
        _checkAndFixGuids();
    }

    public void OnAfterDeserialize() {
        _checkAndFixGuids();
    }

}
