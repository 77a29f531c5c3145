/*
 * Passenger class upgrade: UpdateValues sets CarriageClass from the current level's modifier, and
 * GetUpgradeInfoForLevel previews a level's cost and class name.
 */
using UnityEngine;

public class PassengerCarriageClassUpgrade : BaseCarriageUpgrade<PassengerCarriageClassUpgradeContext, PassengerCarriageClassUpgradeModifierContext>
{
	public PassengerCarriageClassUpgrade(Carriage referenceCarriage) : base(referenceCarriage)
	{
	}

	public EPassengerCarriageClass CarriageClass { get; private set; }

	public override UpgradeInfo GetUpgradeInfoForLevel(int upgradeLevel)
	{
		// There is no level guard here: level 0 and below clamp to Modifiers[0] and still return
		// its cost and class row, unlike the empty preview the other upgrades give.
		int        level = Mathf.Clamp(upgradeLevel, 0, MaxLevel);
		PassengerCarriageClassUpgradeModifierContext cur   = Modifiers[level];
		var upgradeInfo = new UpgradeInfo();
		upgradeInfo.cost = cur.upgradeCost;
		// Uses upgradeModifierColor and the enum member's name as the displayed text.
		upgradeInfo.infoList.Add(new ItemInfo("Carriage class".Localize(ELCategory.Carriage), cur.carriageClass.ToString().SetColor(SpecialModifiersCarriage.Context.upgradeModifierColor), ItemInfo.Type.Basic));

		return upgradeInfo;
	}

	public override ECarriageUpgrade UpgradeType => ECarriageUpgrade.PassengerClass;

	protected override void InitWithContextInternal(PassengerCarriageClassUpgradeContext context)
	{
	}

	protected override void UpdateValues()
	{
		CarriageClass = Modifiers[CurrentLevel].carriageClass;
	}
}
