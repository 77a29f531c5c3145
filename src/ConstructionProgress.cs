/*
 * Shows construction progress by keeping one entry of an ordered list of stage objects active,
 * chosen from how far a set of quest counters has got. Update acts only in play mode. On a timer
 * it calls _updateProgress, which looks up each counter reference through the quest manager.
 * _progress then combines the counters into a 0..1 value using the configured mode, and
 * _setProgress maps that value to a single active stage.
 */
using System.Collections.Generic;
using UnityEngine;
using JetBrains.Annotations;

[ExecuteInEditMode]
public class ConstructionProgress : MonoBehaviour {

    public ConstructionProgressData data;

    private float _updateTime;

    [UsedImplicitly]
    private void Update() {
        // The component also runs in the editor through ExecuteInEditMode, but this check keeps
        // edit mode from touching quest data or stage objects.
        if ( Application.isPlaying ) {
            // _updateTime starts at 0, so the first played frame refreshes at once; after that,
            // progress is refreshed once per 0.43 seconds rather than every frame.
            _updateTime -= Time.deltaTime;
            if ( _updateTime < 0 ) {
                _updateTime = 0.43f;
                _updateProgress();
            }
        }
    }

    private float _progress( List<QuestCounter> qcList ) {
        int p1 = 0;
        int p2 = 0;
        float p3 = 1f;
        float p4 = 0;
        foreach ( QuestCounter qc in qcList ) {
            // Counters with a zero target are skipped to avoid dividing by zero. p1 sums targets,
            // p2 sums counts, p3 multiplies the per-counter ratios and p4 adds them.
            if ( qc.targetValue == 0 ) {
                Debug.LogWarning( "ConstructionProgress: quest counter target value is 0, skipped" );
                continue;
            }
            p1 += qc.targetValue;
            p2 += qc.counter;
            float p = (float)qc.counter / qc.targetValue;
            p3 *= p;
            p4 += p;
        }
        float progress = 0;
        switch ( data.combination ) {
            // Treats the summed count as a stage number: with 5 parts and counts summing to 3,
            // progress is 3 / 4 = 0.75.
            case ConstructionProgressData.EProgressCombiation.TotalByPartsCount: progress = data.parts.Count > 1 ? (float)p2 / (data.parts.Count - 1) : 0; break;
            case ConstructionProgressData.EProgressCombiation.Total: progress = (float)p2 / p1; break;
            // The divisor is the number of references, skipped zero-target counters included.
            case ConstructionProgressData.EProgressCombiation.Medium: progress = p4 / data.counters.Count; break;
            // Multiply stays 1 when every counter was skipped, and drops to 0 once any counter is
            // at 0.
            case ConstructionProgressData.EProgressCombiation.Multiply: progress = p3; break;
        }
        return Mathf.Clamp01(progress);
    }

    private void _setProgress( float progress ) {
        if ( data.parts.Count > 0 ) {
            // Example: 5 parts and progress 0.6 give RoundToInt(2.4) = 2, so only the part at
            // index 2 stays active and the others are deactivated.
            int pid = Mathf.RoundToInt( ( data.parts.Count - 1 ) * progress );
            for ( int i = 0; i < data.parts.Count; i++ ) {
                data.parts[i].SetActive( i == pid );
            }
        }
    }

    private void _updateProgress() {
        // With no references this warning repeats on every timer tick and the stage objects stay
        // as they are.
        if ( data.counters.Count == 0 ) {
            Debug.LogWarning( "ConstructionProgress: no quest counter refs specified" );
            return;
        }
        List<QuestCounter> lst = new List<QuestCounter>();
        foreach ( QuestCounterRef qcRef in data.counters ) {
            lst.Add( Game.questManager.Get( qcRef ) );
        }
        float progress = _progress( lst );
        _setProgress( progress );
    }

}
