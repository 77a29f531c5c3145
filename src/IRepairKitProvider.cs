/// <summary>
/// Repair kit holder with current and base HP; RechargeRepairKit takes a modifier that defaults to
/// 1.0.
/// </summary>
public interface IRepairKitProvider
{
    float RepairKitHp { get; }
    float RepairKitBaseHp { get; }

    void RechargeRepairKit(float modifier = 1.0f);
}
