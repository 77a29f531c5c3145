/*
 * Durability upgrade: UpdateValues copies the durability for CurrentLevel into Durability, and
 * GetUpgradeInfoForLevel returns that level's cost and a formatted durability row.
 */
using UnityEngine;

public class CarriageDurabilityUpgrade : BaseCarriageUpgrade<CarriageDurabilityUpgradeContext, CarriageDurabilityUpgradeModifierContext>
{
	public CarriageDurabilityUpgrade(Carriage referenceCarriage) : base(referenceCarriage)
	{}

	public float Durability { get; private set; }

	public override UpgradeInfo GetUpgradeInfoForLevel(int upgradeLevel)
	{
		// The level is clamped before the check, but it is only used for levels above 0. Level 0
		// or below returns an UpgradeInfo with cost 0 and an empty list.
		int level = Mathf.Clamp(upgradeLevel, 0, MaxLevel);

		UpgradeInfo upgradeInfo = new UpgradeInfo();
		if (upgradeLevel > 0)
		{
			CarriageDurabilityUpgradeModifierContext cur = Modifiers[level];

			upgradeInfo.cost = cur.upgradeCost;

			ItemInfo info = new ItemInfo("Carriage durability".Localize(ELCategory.Carriage));
			info.value = UIHelper.DurabilityToString(cur.durability).SetColor(SpecialModifiersCarriage.Context.upgradeCurrentColor);
			upgradeInfo.infoList.Add(info);
		}

		return upgradeInfo;
	}

	public override ECarriageUpgrade UpgradeType => ECarriageUpgrade.Durability;

	protected override void InitWithContextInternal(CarriageDurabilityUpgradeContext context)
	{}

	protected override void UpdateValues()
	{
		Durability = Modifiers[CurrentLevel].durability;
	}
}
