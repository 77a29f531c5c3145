/*
 * Tender upgrade: keeps the current level's tenderSizeBonus in TenderSizeBonus, raises
 * OnUpadeValue with it, and previews a level's cost and total maximum coal mass.
 */
using System;
using UnityEngine;

public class TenderUpgrade : BaseCarriageUpgrade<TenderUpgradeContext, TenderUpgradeModifierContext>
{
	public event Action<float> OnUpadeValue;

	public float TenderSizeBonus { get; private set; }

	public TenderUpgrade(Carriage referenceCarriage) : base(referenceCarriage)
	{
	}

	public override UpgradeInfo GetUpgradeInfoForLevel(int upgradeLevel)
	{
		var upgradeInfo = new UpgradeInfo();
		// Levels of 0 or less return cost 0 and no rows.
		if (upgradeLevel > 0)
		{
			int level = Mathf.Clamp(upgradeLevel, 0, MaxLevel);
			TenderUpgradeModifierContext cur = Modifiers[level];

			ItemInfo info = new ItemInfo("Tender coal bonus".Localize(ELCategory.Carriage));
			// Adds the tender's base maximum coal mass to the bonus and formats the result as a
			// mass, so 1000 plus 500 shows the 1500 total.
			info.value = UIHelper.MassToString(carriage.Tender.CoalMaxMassBase + cur.tenderSizeBonus, true, default).SetColor(SpecialModifiersCarriage.Context.upgradeCurrentColor);
			upgradeInfo.cost = cur.upgradeCost;
			upgradeInfo.infoList.Add(info);
		}

		return upgradeInfo;
	}

	public override ECarriageUpgrade UpgradeType => ECarriageUpgrade.TenderSize;

	protected override void InitWithContextInternal(TenderUpgradeContext context)
	{
	}

	protected override void UpdateValues()
	{
		TenderSizeBonus = Modifiers[CurrentLevel].tenderSizeBonus;
		OnUpadeValue?.Invoke(TenderSizeBonus);
	}
}
