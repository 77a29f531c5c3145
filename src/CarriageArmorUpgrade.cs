using System;
using UnityEngine;

/// <summary>
/// Upgrade adding armor to the carriage at the cost of extra mass; a locomotive's collision front
/// moves by the level's offset. Listeners hear of every change, since the mass changes with it.
/// </summary>
public class CarriageArmorUpgrade : BaseCarriageUpgrade<CarriageArmorUpgradeContext, CarriageArmorUpgradeModifierContext>
{
	public event Action OnUpdateValues;

	public float ArmorBonus { get; private set; }

	public float MassPenalty { get; private set; }

	public float LocomotiveCollisionOffset { get; private set; }

	public CarriageArmorUpgrade(Carriage referenceCarriage) : base(referenceCarriage)
	{
	}

	public override UpgradeInfo GetUpgradeInfoForLevel(int upgradeLevel)
	{
		var upgradeInfo = new UpgradeInfo();
		if (upgradeLevel > 0)
		{
			int level = Mathf.Clamp(upgradeLevel, 0, MaxLevel);
			CarriageArmorUpgradeModifierContext cur = Modifiers[level];

			upgradeInfo.cost = cur.upgradeCost;

			// Shows the base armor plus the level's bonus, rounded as in the carriage panel.
			ItemInfo info = new ItemInfo("Carriage armor".Localize(ELCategory.Carriage));
			info.value = ((int)(carriage.BaseArmor + cur.armorBonus + 0.5f)).ToString().SetColor(SpecialModifiersCarriage.Context.upgradeCurrentColor);
			upgradeInfo.infoList.Add(info);

			ItemInfo massInfo = new ItemInfo("Mass penalty".Localize(ELCategory.Carriage));
			massInfo.value = UIHelper.ExtendedMassToString(cur.massPenalty).SetColor(SpecialModifiersCarriage.Context.upgradeCurrentColor);
			upgradeInfo.infoList.Add(massInfo);
		}

		return upgradeInfo;
	}

	public override ECarriageUpgrade UpgradeType => ECarriageUpgrade.Armor;

	protected override void InitWithContextInternal(CarriageArmorUpgradeContext context)
	{
	}

	protected override void UpdateValues()
	{
		CarriageArmorUpgradeModifierContext curModifier = Modifiers[CurrentLevel];
		ArmorBonus = curModifier.armorBonus;
		MassPenalty = curModifier.massPenalty;
		LocomotiveCollisionOffset = curModifier.locomotiveCollisionOffset;
		OnUpdateValues?.Invoke();
	}
}
