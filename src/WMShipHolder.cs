/*
 * Inspector settings for world map ships, covering spawn timing, fade and scale values and the
 * ship types, with helpers that pick a type by enum or at random by weight.
 */
using UnityEngine;
using System.Collections.Generic;

public class WMShipHolder : MonoBehaviour
{
  public float timeSpanSec;

  public float timeSpanSpreadSec;

  public AnimationCurve alphaCurve;

  public float distanceAlphaEffect = 2f;

  [Header("Ship types")]
  public List<WMShipContext> shipList;

  [Range(0f, 1f)]
  public float addShipOnStartRate = 0.5f;

  [Range(0f, 1f)]
  public float speedSpreadRate = 0.2f;

  [Range(0f, 1f)]
  public float shipModelScale = 0.7f;

  public WMShipContext GetContextByType(EWMShipType type)
  {
    foreach (WMShipContext context in shipList)
    {
      if (context.type == type)
      {
        return context;
      }
    }
    return null;
  }

  public float NextShipSpawnTime
  {
    get
    {
      // Spawn time is the base plus a random share of the spread.
      return timeSpanSec + timeSpanSpreadSec * Game.random.Value;
    }
  }

  public WMShipContext GetRndContext()
  {
    // Weights are divided by their sum and the roll is walked down the list; weights 1 and 3
    // become 0.25 and 0.75, so a roll of 0.6 passes the first and picks the second. If all weights
    // are zero, or the roll is not below the total, null is returned.
    List<KeyValuePair<float, WMShipContext>> contextProbList = new List<KeyValuePair<float, WMShipContext>>();
    float sum = 0;
    foreach (WMShipContext context in shipList)
    {
      sum += context.probability;
      contextProbList.Add(new KeyValuePair<float, WMShipContext>(context.probability, context));
    }
    if (sum > 0)
    {
      for (int i = 0, count = contextProbList.Count; i < count; i++)
      {
        KeyValuePair<float, WMShipContext> pair = contextProbList[i];
        contextProbList[i] = new KeyValuePair<float, WMShipContext>(pair.Key / sum, pair.Value);
      }
    }
    float rndValue = Game.random.Value;
    foreach (KeyValuePair<float, WMShipContext> pair in contextProbList)
    {
      if (rndValue < pair.Key)
        return pair.Value;
      rndValue -= pair.Key;
    }
    return null;
  }
}
