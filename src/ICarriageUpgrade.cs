/*
 * Tradeable carriage upgrade with levels up to MaxLevel, a cost, per-level info, a SetLevel call
 * and an OnUpgrade callback taking the upgrade type and an int.
 */
using System;


public interface ICarriageUpgrade : ITradeable
{
    string Description { get; }
	Action<ECarriageUpgrade, int> OnUpgrade { get; set; }
    float Cost { get; }
    int MaxLevel { get; }
    int CurrentLevel { get; }

    bool IsEnabled { get; }

    UpgradeInfo GetUpgradeInfoForLevel(int level);
    ECarriageUpgrade UpgradeType { get; }

    void SetLevel(int level);
}
