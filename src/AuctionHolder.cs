/*
 * Holds the auction settings edited in the Unity inspector: a sprite, colors, bid step lists,
 * curves, and the time spans that schedule company and share auctions, their durations and the
 * sleep between them. It also holds the pricing, lot-size, member-count and money rates. The time
 * methods each read one base field and its matching spread field and pass the pair to
 * MathHelper.GetTimeSpanWithSpread. Two members add randomness through Game.random: ShareInLot for
 * the number of shares in a lot, and GetFinishPriceRateByGameLevel for a per-level finish price
 * rate. The serialized fields are the only state.
 */
using UnityEngine;
using System;

public class AuctionHolder : MonoBehaviour 
{
  public Sprite imgShare;
  public DateTimeUnityEditorSpan timeOffsetFirstAuction;
  public DateTimeUnityEditorSpan timeOffsetFirstShareAuction;
  public float[] finishPriceRateByGameLevel;

  public QuestItemRef shareItem;
	
  [Header("Colors")]
  public Color clrLotPriceIdle;
  public Color clrLotPricePlayer;
  public Color clrLotPriceEnemy;
  public AnimationCurve timeEnemyThinkingCurve;

  [Header("Bids")]
  public float[] bidList;
  [Header("Bids share auction")]
	public float[] bidShareAuctionList;

  [Header("Common")]
  public AnimationCurve bidActionCurve;

  [Header("Company in station")]
  public DateTimeUnityEditorSpan timeSpanNextCompanyAuctionBase;
  public DateTimeUnityEditorSpan timeSpanNextCompanyAuctionSpread;

  [Space(10)]
  public DateTimeUnityEditorSpan timeSpanCompanyAuctionDurationBase;
  public DateTimeUnityEditorSpan timeSpanCompanyAuctionDurationSpread;

  [Space(10)]
  public DateTimeUnityEditorSpan timeSpanCompanySleepBase;
  public DateTimeUnityEditorSpan timeSpanCompanySleepSpread;

  [Header("Auction company")]
  [Range(-0.5f, 0f)]
  public float startPriceRate = -0.2f;
  [Range(0f, 1f)]
  public float finishPriceRate = 0.3f;
  public float foldValue = 50;

  [Header("Shares")]
  public DateTimeUnityEditorSpan timeSpanNextShareAuctionBase;
  public DateTimeUnityEditorSpan timeSpanNextShareAuctionSpread;

  [Space(10)]
  public DateTimeUnityEditorSpan timeSpanShareAuctionDurationBase;
  public DateTimeUnityEditorSpan timeSpanShareAuctionDurationSpread;

  [Space(10)]
  public DateTimeUnityEditorSpan timeSpanShareSleepBase;
  public DateTimeUnityEditorSpan timeSpanShareSleepSpread;

  [Header("Auction share")]
  [Range(0f, 1f)]
  public int shareInLotBase = 2;
  public int shareInLotSpread = 3;
  public float allShareBasePrice = 50000;
  public float sharePriceRateByGameLevel = 0.2f;
  public float shareFinalPriceRateByGameLevel = 0.2f;
  public float shareFinalPriceRate = 1.5f;
  public float shareFinalPriceRateSpread = 0.2f;
  /// <summary>
  /// Both holders are created inline, so a freshly added component already has non-null references.
  /// </summary>
  public PersonRef publicShareHolder = new PersonRef();
  public PersonRef opponentShareHolder = new PersonRef();

  [Header("Quantity")]
  public int memberQuantityBase = 5;
  public int memberQuantitySpread = 2;

  [Header("Money")]
  [Range(0f, 1f)]
  public float memberMoneyBaseRate = 0.8f;
  public float memberMoneyByCheafEnemyRate = 0.8f;

  [Header("Bid time")]
  public float timeBaseRate = 4;
  public float timeSpreadRate = 2;

  [Header("Enemy thinking time")]
  public float timeEnemyThinkingBaseRate = 0.3f;
  public float timeEnemyThinkingSpreadRate = 0.6f;

  /// <summary>
  /// The pairing of a base field with its spread field is set only by these method bodies. Swapping
  /// a field here changes which inspector values drive the schedule.
  /// </summary>
  public TimeSpan GetNextCompanyAuctionTimeSpan()
  {
    var timeSpan = timeSpanNextCompanyAuctionBase;
    var spread = timeSpanNextCompanyAuctionSpread;
    return MathHelper.GetTimeSpanWithSpread(timeSpan, spread);
  }

  public TimeSpan GetCompanyAucionDuration()
  {
    var timeSpan = timeSpanCompanyAuctionDurationBase;
    var spread = timeSpanCompanyAuctionDurationSpread;
    return MathHelper.GetTimeSpanWithSpread(timeSpan, spread);
  }

  /// <summary>
  /// The company sleep span uses its own base/spread pair. It is separate from the gap to the next
  /// auction and from the auction duration.
  /// </summary>
  public TimeSpan GetCompanyAuctionSleepDuration()
  {
    var timeSpan = timeSpanCompanySleepBase;
    var spread = timeSpanCompanySleepSpread;
    return MathHelper.GetTimeSpanWithSpread(timeSpan, spread);
  }

  public TimeSpan GetNextShareAuctionTimeSpan()
  {
    var timeSpan = timeSpanNextShareAuctionBase;
    var spread = timeSpanNextShareAuctionSpread;
    return MathHelper.GetTimeSpanWithSpread(timeSpan, spread);
  }

  public TimeSpan GetShareAucionDuration()
  {
    var timeSpan = timeSpanShareAuctionDurationBase;
    var spread = timeSpanShareAuctionDurationSpread;
    return MathHelper.GetTimeSpanWithSpread(timeSpan, spread);
  }

  /// <summary>
  /// Convert.ToInt32 rounds to the nearest integer, with halves going to the even neighbour; it
  /// does not truncate. Example with the defaults: if Game.random.Value returns 0.5, the result is
  /// 2 + ToInt32(1.5) = 2 + 2 = 4.
  /// </summary>
  public int ShareInLot
  {
    get
    {
      return shareInLotBase + Convert.ToInt32(shareInLotSpread * Game.random.Value);
    }
  }

  /// <summary>
  /// The +1 makes level 0 still yield a nonzero rate. Example: for level 2, if Range returns 0.3,
  /// the rate is 3 × 0.3 = 0.9.
  /// </summary>
  public float GetFinishPriceRateByGameLevel(int level)
  {
    return (level + 1) * Game.random.Range(0.2f, 0.4f);
  }
}
