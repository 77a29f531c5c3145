/*
 * Engine consumption upgrade: keeps the current level's consumptionReduction in
 * CoalConsumptionReduction, raises OnUpdateValues with it, and previews a level's cost and coal
 * use.
 */
using System;
using UnityEngine;

public class EngineConsumptionUpgrade : BaseCarriageUpgrade<EngineConsumptionUpgradeContext, EngineConsumptionUpgradeModifierContext>
{
	public event Action<float> OnUpdateValues;

	public float CoalConsumptionReduction { get; private set; }

	public EngineConsumptionUpgrade(Carriage referenceCarriage) : base(referenceCarriage)
	{
	}

	public override UpgradeInfo GetUpgradeInfoForLevel(int upgradeLevel)
	{
		var upgradeInfo = new UpgradeInfo();
		// Non-positive levels return zero cost and no rows.
		if (upgradeLevel > 0)
		{
			int level = Mathf.Clamp(upgradeLevel, 0, MaxLevel);
			EngineConsumptionUpgradeModifierContext cur = Modifiers[level];

			ItemInfo info = new ItemInfo("Coal consumption reduction".Localize(ELCategory.Carriage));
			// Instead of printing the reduction, asks the engine for the coal spent per meter at
			// this carriage's mass with the level's reduction passed in, so the row shows the
			// resulting consumption.
			float consumption = carriage.Engine.GetSpendedCoalKgPerMeter(carriage.Mass, 1.0f, cur.consumptionReduction, null);
			string txt = UIHelper.CoalConsumptionToString(consumption, true, default, "0.00");
			info.value = txt.SetColor(SpecialModifiersCarriage.Context.upgradeCurrentColor);
			upgradeInfo.cost = cur.upgradeCost;
			upgradeInfo.infoList.Add(info);
		}

		return upgradeInfo;
	}

	public override ECarriageUpgrade UpgradeType => ECarriageUpgrade.EngineConsumption;

	protected override void InitWithContextInternal(EngineConsumptionUpgradeContext context)
	{
	}

	protected override void UpdateValues()
	{
		CoalConsumptionReduction = Modifiers[CurrentLevel].consumptionReduction;
		OnUpdateValues?.Invoke(CoalConsumptionReduction);
	}
}
