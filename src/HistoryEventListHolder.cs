/*
 * Component holding the mandatory and variable event templates plus rndEventsRatio, the chance
 * each variable event joins a new game.
 */
using UnityEngine;

public class HistoryEventListHolder : MonoBehaviour
{
    public HistoryEventContextFList eventList;
    public HistoryEventContextFList eventRndList;

    public bool enableInfoMessage = true;

    [Range(0, 30)]
    [Tooltip("If zero, will be saved all history events")]
    public int maxSavedEventCount = 15;

    [Range(0, 1)]
    public float rndEventsRatio = 0.5f;
}
