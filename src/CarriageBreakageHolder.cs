/*
 * Tunes carriage and locomotive breakdowns and prepares lookup data from those settings. Init must
 * run first. It maps each danger level to its first matching type entry. It then turns the
 * carriage and locomotive breakage lists into (index, normalized probability) tuples, adding up
 * the danger points of their levels along the way. GetNormalizedBreakageList filters those tuples
 * by current HP rate. The Sum…DangerPoints properties add the all-HP danger points on top of the
 * stored sums.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class CarriageBreakageHolder : MonoBehaviour
{
  [Header("Max influence rate")]
  [Range(0f, 1f)]
  public float maxSpeedLossRate;
  [Range(0f, 1f)]
  public float maxPowerLossRate;
  [Range(0f, 1f)]
  public float maxCoalConsumptionIncreasesRate;
  [Range(0f, 1f)]
  public float maxHpDecreaseRate;

  public CarriageBreakageContextFList locomotiveBreakageList;
  public CarriageBreakageContextFList carriageBreakageList;

  [Header("Breakage type")]
  [Range(0f, 100f)]
  public int allHpDangerPoints;

  public CarriageBreakageTypeContextFList carriageBreakageTypeList;

  private int sumLocomotiveDangerPoints;
  private int sumCarriageDangerPoints;

  public float distanceForCheckInUIKm = 1000f;
  [Range(1f, 50f)]
  public float distanceForCheckKm = 10f;
  [Range(1f, 20f)]
  public float maxCarriageDurability = 1f;
  [Range(0f, 1f)]
  public float durabilityRate = 0.3f;
  [Range(0f, 1f)]
  public float hpRate = 0.3f;
  [Range(0f, 1f)]
  public float breakageChanceRate = 0.2f;
  [Range(0f, 5000f)]
  public float fixPrice = 1000;
  [Range(0f, 100f)]
  public float fixTimeHours = 100f;

  public List<Tuple<int, float>> NormalizedCarriageBreakageList { get; private set; }
  public List<Tuple<int, float>> NormalizedLocomotiveBreakageList { get; private set; }

  private Dictionary<CarriageBreakageContext.EDangerLevel, CarriageBreakageDangerLevelContext> DangerLevelMap { get; set; }

  /// <summary>
  /// DangerLevelMap is null until this runs, so GetDangerLevelContext and FillNormalizedList would
  /// throw if called earlier.
  /// </summary>
  public void Init()
  {
    DangerLevelMap = new Dictionary<CarriageBreakageContext.EDangerLevel, CarriageBreakageDangerLevelContext>();
    
    foreach (var item in carriageBreakageTypeList)
    {
      // When several type entries share a danger level, the first one in the list is kept and
      // later ones are ignored.
      if (DangerLevelMap.ContainsKey(item.dangerLevel))
      {
        continue;
      }
      DangerLevelMap.Add(item.dangerLevel, item);
    }

    // The sums are reset because FillNormalizedList adds to them through ref. Without the reset, a
    // second Init call would double them.
    sumCarriageDangerPoints = 0;
    NormalizedCarriageBreakageList = FillNormalizedList(carriageBreakageList, ref sumCarriageDangerPoints);

    sumLocomotiveDangerPoints = 0;
    NormalizedLocomotiveBreakageList = FillNormalizedList(locomotiveBreakageList, ref sumLocomotiveDangerPoints);
  }

  /// <summary>
  /// Returns only the summed level points, without allHpDangerPoints. The Sum…DangerPoints
  /// properties include that value.
  /// </summary>
  public int GetSumDangerPoints(bool isLocomotive)
  {
    return isLocomotive ? sumLocomotiveDangerPoints : sumCarriageDangerPoints;
  }

  /// <summary>
  /// An unknown level gets a new default context on every call rather than null, so callers need no
  /// null check.
  /// </summary>
  public CarriageBreakageDangerLevelContext GetDangerLevelContext(CarriageBreakageContext.EDangerLevel key)
  {
    return DangerLevelMap.ContainsKey(key) ? DangerLevelMap[key] : new CarriageBreakageDangerLevelContext();
  }

  /// <summary>
  /// An entry is kept only when its hpDecreaseRate does not exceed carriageHpRate. Example: at a
  /// rate of 0.5, an entry with 0.6 is dropped. The kept shares are not rescaled, so they can add
  /// up to less than 1. tuple.First is the position in the source list and indexes
  /// CarriageBreakage.GetBreakageContextList.
  /// </summary>
  public List<Tuple<int, float>> GetNormalizedBreakageList(bool isLocomotive, float carriageHpRate)
  {
    List<Tuple<int, float>> normalyzedList = new List<Tuple<int, float>>();

    var normalizedList = isLocomotive ? NormalizedLocomotiveBreakageList : NormalizedCarriageBreakageList;
    foreach (var tuple in normalizedList)
    {
      var breakageContext = CarriageBreakage.GetBreakageContextList(isLocomotive)[tuple.First];
      if (carriageHpRate < breakageContext.hpDecreaseRate)
      {
        continue;
      }
      normalyzedList.Add(tuple);
    }

    return normalyzedList;
  }

  public int SumLocomotiveDangerPoints
  {
    get { return allHpDangerPoints + sumLocomotiveDangerPoints; }
  }

  public int SumCarriageDangerPoints
  {
    get { return allHpDangerPoints + sumCarriageDangerPoints; }
  }

  /// <summary>
  /// An empty list returns at once and leaves sumDamagePoint unchanged. Levels missing from
  /// DangerLevelMap add no points but still take part in the probabilities.
  /// </summary>
  private List<Tuple<int, float>> FillNormalizedList(CarriageBreakageContextFList breakageList, ref int sumDamagePoint)
  {
    List<Tuple<int, float>> normalyzedList = new List<Tuple<int, float>>();
    if (breakageList.Count == 0)
    {
      return normalyzedList;
    }

    float sum = 0f;
    for (int i = 0, iEnd = breakageList.Count; i < iEnd; ++i)
    {
      var item = breakageList[i];
      if (DangerLevelMap.ContainsKey(item.dangerLevel))
      {
        sumDamagePoint += DangerLevelMap[item.dangerLevel].dangerPoints;
      }
      sum += item.probability;
      normalyzedList.Add(new Tuple<int, float>(i, item.probability));
    }

    // Each probability is scaled by 1/sum. Example: 2, 1, 1 become 0.5, 0.25, 0.25. When
    // MathHelper.IsNotZero rejects the sum, the factor is 0 and every share becomes 0 instead of
    // dividing by zero.
    float normalizedDenom = MathHelper.IsNotZero(sum) ? 1f / sum : 0f;
    for (int i = 0, iEnd = normalyzedList.Count; i < iEnd; ++i)
    {
      // Each entry is replaced with a scaled copy that keeps its original index.
      normalyzedList[i] = new Tuple<int, float>(normalyzedList[i].First, normalyzedList[i].Second * normalizedDenom);
    }

    return normalyzedList;
  }
}
