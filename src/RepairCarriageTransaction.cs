/*
 * Prices repairing a carriage for a chosen number of hours at a CarriageRepairService. Init sets
 * the carriage and its icon, and SetHours records the hours, the HP restored, the post-repair HP
 * fraction and the price. Unlike the healing price, this one rounds up with Mathf.Ceil and has no
 * minimum, so a carriage at full HP costs 0. The breakage list is assigned by callers and carried
 * into RepairEntityData.
 */
using System.Collections.Generic;
using UnityEngine;

public class RepairCarriageTransaction : ITradeable
{
    private readonly CarriageRepairService _service;
    private float _carriageCoefficient;
    private float _repairAmount;

    public RepairCarriageTransaction(CarriageRepairService service)
    {
        _service = service;
    }

    /// <summary>
    /// RepairEntityData(transaction) stores this same list reference.
    /// </summary>
    public List<BreakageSerializeData> BreakageSerializeDataList { get; set; }

    public Carriage Carriage
    {
        get;
        private set;
    }

    public int RepairHours { get; private set; }

    public void Init(Carriage carriage)
    {
        Carriage = carriage;
        Icon = carriage.Icon;
    }


    public float CarriageCoefficient
    {
        get
        {
            return _carriageCoefficient;
        }
    }

    public float RepairAmount
    {
        get
        {
            return _repairAmount;
        }
    }

    public void SetHours(int hours)
    {
        RepairHours = hours;
        BasePrice = GetPriceForRepairCarriage(_service, Carriage, hours, out _carriageCoefficient, out _repairAmount) * BasePriceModifier;
    }

    public string Name
    {
        get
        {
            return "Repair {carriageName}".Localize(ELCategory.Carriage).Replace("{carriageName}", Carriage.Name.Localize(ELCategory.Name));
        }
    }

    public Sprite Icon { get; private set; }
    public float BasePrice { get; private set; }
    public float BasePriceModifier { get { return 1; } }
    public float SellPrice { get { return 0; } }
    public EDiscountMask DiscountMask { get { return EDiscountMask.TraderSkill; } }

    /// <summary>
    /// Repair is capped at base HP. With Hp 150 of 200 at 20 per hour, 2 hours give 190 and a
    /// fraction of 0.95; 3 hours would reach 210, so 50 is restored and the fraction is 1.
    /// </summary>
    private static float GetPriceForRepairCarriage(CarriageRepairService service, Carriage carriage, int hours, out float afterRepairingHPCoefficient, out float repairAmount)
    {
        float overHealAmount = hours * service.HpAmountPerHour;
        float internalRapairAmount;

        float carriageHp = carriage.Hp;
        float baseHp = carriage.BaseHp;

        float carriageAfterRepair = carriageHp + overHealAmount;
        if (carriageAfterRepair > baseHp)
        {
            afterRepairingHPCoefficient = 1;
            internalRapairAmount = baseHp - carriageHp;
        }
        else
        {
            float afterRepairVirtual = carriageHp + overHealAmount;
            afterRepairingHPCoefficient = afterRepairVirtual / baseHp;
            internalRapairAmount = overHealAmount;
        }

        repairAmount = internalRapairAmount;

        // Any fractional cost rounds up: 40 × 0.1 = 4 stays 4, and 41 × 0.1 = 4.1 becomes 5.
        return (Mathf.Ceil(internalRapairAmount * service.CostPerHP));
    }
}
