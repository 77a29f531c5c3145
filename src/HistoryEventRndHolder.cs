using UnityEngine;
using System;

/// <summary>
/// Properties collection for rnd history events.
/// </summary>
public class HistoryEventRndHolder : MonoBehaviour
{
  //[Editable]

  [Range(1, 30)]
  /// <summary>
  /// Event spawn time with spread.
  /// </summary>
  public int rndHistoryEventDaysSpan = 5;

  [Range(1, 30)]
  /// <summary>
  /// Time to next event.
  /// </summary>
  public int nextEventIntervalDays = 7;

  [Range(1, 30)]
  public int nextEventIntervalDaysSpread = 7;

  [Range(0f, 3f)]
  /// <summary>
  /// Rate for trading goods.
  /// </summary>
  public float transportationCostRate = 2f;

  /// <summary>
  /// Caps how many goods a Wealth or Demand event changes.
  /// </summary>
  [Range(0, 13)]
  public int maxGoodsInWealth = 3;

  /// <summary>
  /// Holds one context for each random event kind.
  /// </summary>
  public HistoryEventRndContext[] contextArray = new HistoryEventRndContext[HistoryEventRndContext.EventTypeQuantity];

}
