/*
 * Serializable save record of a StationCompany, written by GetModifier and read by the
 * StationCompany(modifier, economy) constructor. The copy constructor deep-copies goodsModifier
 * through DeepCopy and copies every other field directly.
 */
using System;

[Serializable]
public class StationCompanyModifier
{
	public bool isOwnedByPlayer = false;
	/// <summary>
	/// Defaults to DateTime.MinValue.
	/// </summary>
	public DateTime nextAuctionDate = new DateTime();
	public string sguid = "";
	public int price = 0;
	public float currentMoney = 0f;
	public float moneyIncrementRate = 0f;
	// Modifiers
	public EconomyGoodsModifiersContext goodsModifier = null;
	public EStationCompanyType type;

	public StationCompanyModifier() { }
	public StationCompanyModifier(StationCompanyModifier obj)
	{
		this.isOwnedByPlayer = obj.isOwnedByPlayer;
		this.nextAuctionDate = obj.nextAuctionDate;
		this.sguid = obj.sguid;
		this.goodsModifier = obj.goodsModifier != null ? obj.goodsModifier.DeepCopy() : null;
		this.price = obj.price;
		this.type = obj.type;
		this.currentMoney = obj.currentMoney;
		this.moneyIncrementRate = obj.moneyIncrementRate;
	}
}
