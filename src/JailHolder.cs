/*
 * Inspector settings for jails, with helpers that roll NPC jail time, jail update intervals and
 * NPC deposits, each as a base value plus a random spread.
 */
using UnityEngine;

public class JailHolder : MonoBehaviour
{
  //[NPC]
  public DateTimeUnityEditorSpan npcJailTimeBase;

  public DateTimeUnityEditorSpan npcJailTimeSpread;

  //[InGame]
  public DateTimeUnityEditorSpan jailUpdateTimeBase;

  public DateTimeUnityEditorSpan jailUpdateTimeSpread;

  public int countJailInGame = 4;

  public int countNpcPrisonersInJail = 2;

  [Range(0, 1)]
  public float depositDiscountByTimeRate = .5f;

  public float npcDepositBase = 100;

  public float npcDepositSpread = 50;

  public float npcDepositFoldValue = 10;

  public int minJailTerm = 30;

  public float moneyToTermRate = 10;

  public float attitudeToTimeInJailRate = 1;

  public System.TimeSpan GetNpcJailTime()
  {
    return MathHelper.GetTimeSpanWithSpread(npcJailTimeBase, npcJailTimeSpread);
  }

  public System.TimeSpan GetJailUpdateTimeSpan()
  {
    return MathHelper.GetTimeSpanWithSpread(jailUpdateTimeBase, jailUpdateTimeSpread);
  }

  public float GetNpcDeposit()
  {
    // The deposit is the base plus a random share of the spread; a roll of 0.5 with the defaults
    // 100 and 50 gives 125.
    return npcDepositBase + Game.random.Value * npcDepositSpread;
  }
}
