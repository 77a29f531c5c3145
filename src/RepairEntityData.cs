/*
 * Serializable record of one entity held by a repair or heal service: its UID, hours of service
 * left, a date stamp and optional breakage data. The parameterless constructor leaves the UID at
 * -1.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class RepairEntityData
{
    public int serviceTimeLeft;
    public DateTime lastCheckDate;
    public List<BreakageSerializeData> breakageSerializeList;

    public RepairEntityData()
    {
        entityUID = -1;
    }

    /// <summary>
    /// Shares the transaction's breakage list rather than copying it.
    /// </summary>
    public RepairEntityData(RepairCarriageTransaction transaction)
    {
        entityUID = transaction.Carriage.UID;
        serviceTimeLeft = transaction.RepairHours;
        lastCheckDate = Game.timeLine.Date;
        breakageSerializeList = transaction.BreakageSerializeDataList;
    }

    public RepairEntityData(int UID, DateTime dateTime, int serviceTime)
    {
        entityUID = UID;
        serviceTimeLeft = serviceTime;
        lastCheckDate = dateTime;
    }
    public int entityUID = -1;
}
