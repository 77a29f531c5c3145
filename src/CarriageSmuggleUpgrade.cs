/*
 * Smuggle upgrade: UpdateValues keeps the current level's contrabandDetection in
 * ContrabandDetection, and GetUpgradeInfoForLevel previews a level's cost and resulting smuggle
 * coefficient.
 */
using UnityEngine;

public class CarriageSmuggleUpgrade : BaseCarriageUpgrade<CarriageSmuggleUpgradeContext, CarriageSmuggleUpgradeModifierContext>
{
	public CarriageSmuggleUpgrade(Carriage referenceCarriage) : base(referenceCarriage)
	{}

	public float ContrabandDetection { get; private set; }

	public override UpgradeInfo GetUpgradeInfoForLevel(int upgradeLevel)
	{
		UpgradeInfo upgradeInfo = new UpgradeInfo();
		// Levels of 0 or less give an empty preview with zero cost.
		if (upgradeLevel > 0)
		{
			int level = Mathf.Clamp(upgradeLevel, 0, MaxLevel);
			CarriageSmuggleUpgradeModifierContext cur = Modifiers[level];

			ItemInfo info = new ItemInfo("Smuggle chance bonus".Localize(ELCategory.Carriage));
			// Adds the carriage's base coefficient to the level's value before formatting it as a
			// percent, so the row shows the total and not the increment alone.
			info.value = UIHelper.PercentToString(carriage.BaseSmuggleCoefficient + cur.contrabandDetection, true).SetColor(SpecialModifiersCarriage.Context.upgradeCurrentColor);
			upgradeInfo.cost = cur.upgradeCost;
			upgradeInfo.infoList.Add(info);
		}

		return upgradeInfo;
	}

	public override ECarriageUpgrade UpgradeType => ECarriageUpgrade.Smuggle;

	protected override void InitWithContextInternal(CarriageSmuggleUpgradeContext context)
	{
	}

	protected override void UpdateValues()
	{
		ContrabandDetection = Modifiers[CurrentLevel].contrabandDetection;
	}
}
