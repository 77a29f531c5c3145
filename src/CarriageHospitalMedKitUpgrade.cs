/*
 * Hospital med kit upgrade: stores the current level's medkitBonus in MedKitBonus, raises
 * OnUpdateValue with it, and previews a level's cost and total kit amount.
 */
using System;
using UnityEngine;

public class CarriageHospitalMedKitUpgrade : BaseCarriageUpgrade<CarriageHospitalMedKitUpgradeContext, CarriageHospitalMedKitUpgradeModifierContext>
{
	public event Action<float> OnUpdateValue;

	public float MedKitBonus { get; private set; }

	public CarriageHospitalMedKitUpgrade(Carriage referenceCarriage) : base(referenceCarriage)
	{
	}

	public override UpgradeInfo GetUpgradeInfoForLevel(int upgradeLevel)
	{
		var upgradeInfo = new UpgradeInfo();
		if (upgradeLevel > 0)
		{
			int level = Mathf.Clamp(upgradeLevel, 0, MaxLevel);
			CarriageHospitalMedKitUpgradeModifierContext cur = Modifiers[level];

			ItemInfo info = new ItemInfo("Medical kit bonus".Localize(ELCategory.Carriage));
			// Shows the total rather than the bonus: a base repair kit amount of 50 plus a bonus
			// of 10 displays as 60 health points.
			info.value = UIHelper.HealthPointsToString(carriage.HealZone.BaseRepairKitAmount + cur.medkitBonus).SetColor(SpecialModifiersCarriage.Context.upgradeCurrentColor);
			upgradeInfo.cost = cur.upgradeCost;
			upgradeInfo.infoList.Add(info);
		}

		return upgradeInfo;
	}

	public override ECarriageUpgrade UpgradeType => ECarriageUpgrade.HospitalMedKit;

	protected override void InitWithContextInternal(CarriageHospitalMedKitUpgradeContext context)
	{
	}

	protected override void UpdateValues()
	{
		MedKitBonus = Modifiers[CurrentLevel].medkitBonus;
		// Subscribers get the same value that MedKitBonus now holds, because the property is
		// assigned first.
		OnUpdateValue?.Invoke(MedKitBonus);
	}
}
