/*
 * Flat snapshot of EconomyGoods state, produced by GetModifier and read back by
 * ApplyModifiersContext.
 */
using Newtonsoft.Json;


public class EconomyGoodsModifiersContext
{
  public bool isContraband;
  public float incrementRate;
  public float quantity;
  public int quantityStatistic;
  public float basePrice;
  public float buyPrice;
  public float sellPrice;
  public float minDeliveryAttitude;

  public EEconomyGoodsType type;

  public EconomyGoodsModifiersContext()
  {
  }

  public EconomyGoodsModifiersContext DeepCopy()
  {
    // Every field is a value type, so the memberwise clone shares nothing with the original.
    return (EconomyGoodsModifiersContext)this.MemberwiseClone();
  }
}
