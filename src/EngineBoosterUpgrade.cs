/*
 * Engine booster upgrade: keeps the current level's boosterDurationBonus in BoosterDurationBonus,
 * raises OnUpdateValues with it, and previews a level's cost and total booster duration.
 */
using System;
using UnityEngine;

public class EngineBoosterUpgrade : BaseCarriageUpgrade<EngineBoosterUpgradeContext, EngineBoosterUpgradeModifierContext>
{
	public event Action<float> OnUpdateValues;

	public float BoosterDurationBonus { get; private set; }

	public EngineBoosterUpgrade(Carriage referenceCarriage) : base(referenceCarriage)
	{
	}

	public override UpgradeInfo GetUpgradeInfoForLevel(int upgradeLevel)
	{
		var upgradeInfo = new UpgradeInfo();
		// Non-positive levels return zero cost and no rows.
		if (upgradeLevel > 0)
		{
			int level = Mathf.Clamp(upgradeLevel, 0, MaxLevel);
			EngineBoosterUpgradeModifierContext cur = Modifiers[level];

			upgradeInfo.cost = cur.upgradeCost;

			ItemInfo info = new ItemInfo("Booster duration bonus".Localize(ELCategory.Carriage));
			// Previews the base duration plus the level bonus as a time, so a base of 10 plus a
			// bonus of 5 is formatted from 15. The third argument is that parameter type's default
			// value.
			info.value = UIHelper.TimeToString(carriage.Engine.Faf.BaseDuration + cur.boosterDurationBonus, true, default).SetColor(SpecialModifiersCarriage.Context.upgradeCurrentColor);
			upgradeInfo.infoList.Add(info);
		}

		return upgradeInfo;
	}

	public override ECarriageUpgrade UpgradeType => ECarriageUpgrade.EngineBooster;

	protected override void InitWithContextInternal(EngineBoosterUpgradeContext context)
	{
	}

	protected override void UpdateValues()
	{
		BoosterDurationBonus = Modifiers[CurrentLevel].boosterDurationBonus;
		OnUpdateValues?.Invoke(BoosterDurationBonus);
	}
}
