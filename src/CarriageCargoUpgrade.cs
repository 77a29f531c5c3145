/*
 * Cargo upgrade: reads the per-level modifier table to set MaxCargoVolume and notify subscribers,
 * and builds the cost and cargo row for a level's preview. The two serializable context classes
 * below carry that table.
 */
using System;
using UnityEngine;

public class CarriageCargoUpgrade : BaseCarriageUpgrade<CarriageCargoUpgradeContext, CarriageCargoUpgradeModifierContext>
{
	public event Action<int> OnUpdateValues;

	public int MaxCargoVolume { get; private set; }

	public CarriageCargoUpgrade(Carriage referenceCarriage) : base(referenceCarriage)
	{
	}

	public override UpgradeInfo GetUpgradeInfoForLevel(int upgradeLevel)
	{
		var upgradeInfo = new UpgradeInfo();
		// A level of 0 or below yields an empty UpgradeInfo with cost 0 and no rows. Higher levels
		// are clamped, so with MaxLevel 3 a request for level 5 reads Modifiers[3].
		if (upgradeLevel > 0)
		{
			int level = Mathf.Clamp(upgradeLevel, 0, MaxLevel);
			CarriageCargoUpgradeModifierContext cur = Modifiers[level];

			upgradeInfo.cost = cur.upgradeCost;

			ItemInfo info = new ItemInfo("Cargo bonus".Localize(ELCategory.Carriage));
			// Shows the level's volume as it stands, without adding any base value, in the
			// current-level color.
			info.value = cur.maxCargoVolume.ToString().SetColor(SpecialModifiersCarriage.Context.upgradeCurrentColor);
			upgradeInfo.infoList.Add(info);
		}

		return upgradeInfo;
	}

	public override ECarriageUpgrade UpgradeType => ECarriageUpgrade.Cargo;

	protected override void InitWithContextInternal(CarriageCargoUpgradeContext context)
	{
	}

	protected override void UpdateValues()
	{
		// The property is set before the event fires, so a handler that reads MaxCargoVolume sees
		// the same value it was passed.
		MaxCargoVolume = Modifiers[CurrentLevel].maxCargoVolume;
		OnUpdateValues?.Invoke(MaxCargoVolume);
	}
}

[Serializable]
public class CarriageCargoUpgradeContext : BaseCarriageUpgradeContext<CarriageCargoUpgradeModifierContext>
{
}

[Serializable]
public class CarriageCargoUpgradeModifierContext : BaseCarriageUpgradeModifierContext
{
	public int maxCargoVolume;
}
