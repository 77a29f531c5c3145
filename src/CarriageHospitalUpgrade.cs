/*
 * Hospital heal upgrade: keeps the current level's healAmountBonus in HealAmountBonus, reports it
 * through OnUpdateValue, and previews a level's cost and resulting heal rate.
 */
using System;
using UnityEngine;

public class CarriageHospitalUpgrade : BaseCarriageUpgrade<CarriageHospitalUpgradeContext, CarriageHospitalUpgradeModifierContext>
{
	public event Action<float> OnUpdateValue;

	public float HealAmountBonus { get; private set; }

	public CarriageHospitalUpgrade(Carriage referenceCarriage) : base(referenceCarriage)
	{
	}

	public override UpgradeInfo GetUpgradeInfoForLevel(int upgradeLevel)
	{
		UpgradeInfo upgradeInfo = new UpgradeInfo();
		// Non-positive levels return cost 0 and no rows. Higher levels are clamped to MaxLevel
		// before indexing.
		if (upgradeLevel > 0)
		{
			int level = Mathf.Clamp(upgradeLevel, 0, MaxLevel);
			CarriageHospitalUpgradeModifierContext cur = Modifiers[level];

			ItemInfo info = new ItemInfo("Heal amount bonus".Localize(ELCategory.Carriage));
			// Displays base plus bonus followed by a localized unit: a base of 5 and a bonus of 2
			// give 7 followed by the localized hp/s text.
			info.value = ((carriage.HealZone.BaseHealAmount + cur.healAmountBonus) + " " + "hp/s".Localize(ELCategory.PhysUnits)).SetColor(SpecialModifiersCarriage.Context.upgradeCurrentColor);
			upgradeInfo.cost = cur.upgradeCost;
			upgradeInfo.infoList.Add(info);
		}

		return upgradeInfo;
	}

	public override ECarriageUpgrade UpgradeType => ECarriageUpgrade.Hospital;

	protected override void InitWithContextInternal(CarriageHospitalUpgradeContext context)
	{
	}

	protected override void UpdateValues()
	{
		HealAmountBonus = Modifiers[CurrentLevel].healAmountBonus;
		OnUpdateValue?.Invoke(HealAmountBonus);
	}
}
