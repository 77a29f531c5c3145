/// <summary>
/// Holds the repair rates shared by a town's repair services. Init copies the cost per HP, the
/// daily HP amount and the entity limit from the context. It derives the hourly amount as the daily
/// amount divided by 24, so 240 per day gives 10 per hour. It then hands the same context to the
/// subclass through InitInternal.
/// </summary>
public abstract class BaseRepairService : ITimeHourUpdateable
{
    public float CostPerHP { get; private set; }
    public float HpAmountPerDay { get; private set; }
    public float HpAmountPerHour { get; private set; }
    public int MaxEntities { get; private set; }

    public void Init(RepairServiceContext context)
    {
        CostPerHP = context.costPerHP;
        HpAmountPerDay = context.amountPerDay;
        HpAmountPerHour = HpAmountPerDay / 24f;
        MaxEntities = context.maxEntities;
        InitInternal(context);
    }

    protected abstract void InitInternal(RepairServiceContext context);
    public abstract RepairServiceContext GetContext();

    public abstract string TownName { get; }
    public abstract void OnHourUpdate(int hours);
}
