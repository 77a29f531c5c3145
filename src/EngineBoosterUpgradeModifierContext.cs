/*
 * One booster level: the duration added to the engine's base booster duration.
 */
using System;

[Serializable]
public class EngineBoosterUpgradeModifierContext : BaseCarriageUpgradeModifierContext
{
	public float boosterDurationBonus;
}
