/*
 * Engine power upgrade: keeps the current level's powerBonus in PowerBonus, raises OnUpdateValues
 * with it, and previews a level's cost and total engine power.
 */
using System;
using UnityEngine;

public class EnginePowerUpgrade : BaseCarriageUpgrade<EnginePowerUpgradeContext, EnginePowerUpgradeModifierContext>
{
	public event Action<float> OnUpdateValues;

	public float PowerBonus { get; private set; }

	public EnginePowerUpgrade(Carriage referenceCarriage) : base(referenceCarriage)
	{
	}

	public override UpgradeInfo GetUpgradeInfoForLevel(int upgradeLevel)
	{
		var upgradeInfo = new UpgradeInfo();
		// Zero or negative levels yield an empty preview costing 0.
		if (upgradeLevel > 0)
		{
			int level = Mathf.Clamp(upgradeLevel, 0, MaxLevel);
			EnginePowerUpgradeModifierContext cur = Modifiers[level];

			ItemInfo info = new ItemInfo("Engine power bonus".Localize(ELCategory.Carriage));
			// Shows the engine's base maximum power plus the level bonus, so the row gives the
			// resulting power rather than just the increase.
			info.value = UIHelper.PowerToString(carriage.Engine.MaxPowerBase + cur.powerBonus, true, default).SetColor(SpecialModifiersCarriage.Context.upgradeCurrentColor);
			upgradeInfo.cost = cur.upgradeCost;
			upgradeInfo.infoList.Add(info);
		}

		return upgradeInfo;
	}

	public override ECarriageUpgrade UpgradeType => ECarriageUpgrade.EnginePower;

	protected override void InitWithContextInternal(EnginePowerUpgradeContext context)
	{
	}

	protected override void UpdateValues()
	{
		PowerBonus = Modifiers[CurrentLevel].powerBonus;
		OnUpdateValues?.Invoke(PowerBonus);
	}
}
