/*
 * Fire protection upgrade: UpdateValues copies flammability and spawn chance for CurrentLevel into
 * two properties, and GetUpgradeInfoForLevel builds the preview cost and row. The preview row
 * shows only flammability, formatted as a percent.
 */
using UnityEngine;

public class CarriageFireProtectionUpgrade : BaseCarriageUpgrade<CarriageFireProtectionUpgradeContext, CarriageFireProtectionModifierContext>
{
	public CarriageFireProtectionUpgrade(Carriage referenceCarriage) : base(referenceCarriage)
	{
	}

	public float Flammability { get; private set; }

	public float FireSpawnChance { get; private set; }

	public override UpgradeInfo GetUpgradeInfoForLevel(int upgradeLevel)
	{
		// Levels above MaxLevel read the last allowed entry. Levels of 0 or below skip the lookup
		// and return cost 0 with no rows.
		int level = Mathf.Clamp(upgradeLevel, 0, MaxLevel);

		UpgradeInfo upgradeInfo = new UpgradeInfo();
		if (upgradeLevel > 0)
		{
			CarriageFireProtectionModifierContext cur = Modifiers[level];

			upgradeInfo.cost = cur.upgradeCost;

			ItemInfo info = new ItemInfo("Carriage fire protection".Localize(ELCategory.Carriage));
			info.value = UIHelper.PercentToString(cur.flammability, true).SetColor(SpecialModifiersCarriage.Context.upgradeCurrentColor);
			upgradeInfo.infoList.Add(info);
		}

		return upgradeInfo;
	}

	public override ECarriageUpgrade UpgradeType => ECarriageUpgrade.FireProtect;

	protected override void InitWithContextInternal(CarriageFireProtectionUpgradeContext context)
	{
	}

	protected override void UpdateValues()
	{
		// Read once, so both properties come from the same level entry.
		CarriageFireProtectionModifierContext curModifier = Modifiers[CurrentLevel];
		Flammability = curModifier.flammability;
		FireSpawnChance = curModifier.spawnChance;
	}
}
