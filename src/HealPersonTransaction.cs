/*
 * Prices healing a person for a chosen number of hours at a CharacterHealService. Init stores the
 * person and their icon, then SetHours works out the HP actually restored, the resulting HP
 * fraction and a price of at least 1 from the service's hourly rate and cost per HP.
 */
using UnityEngine;

public class HealPersonTransaction : ITradeable
{
    public int RepairHours { get; private set; }
    private float _restoredHp;
    private float _relativeHp;

    public float RelativeHp { get { return _relativeHp; } }

    private readonly CharacterHealService _service;
    private Person _person;
    public HealPersonTransaction(CharacterHealService service)
    {
        _service = service;
    }

    public void Init(Person person)
    {
        Icon = person.Icon;
        // Init must run before SetHours, which reads _person.
        _person = person;
    }

    
    public float RestoreHP { get { return _restoredHp; } }

    public void SetHours(int hours)
    {
        RepairHours = hours;

        // BasePriceModifier is 1, so the price is the rounded cost, raised to 1 when it is lower.
        BasePrice = GetPriceForHealPerson(_service, _person, hours, out _relativeHp, out _restoredHp) * BasePriceModifier;
        if (BasePrice < 1)
        {
            BasePrice = 1;
        }
    }

    public string Name
    {
        get { return "Heal character"; }
    }

    public Sprite Icon { get; private set; }
    public float BasePrice { get; private set; }
    public float BasePriceModifier { get { return 1; } }
    public float SellPrice { get { return 0; } }
    public EDiscountMask DiscountMask { get { return EDiscountMask.TraderSkill; } }

    /// <summary>
    /// Healing is capped at base HP. With HP 60 of 100 at 10 per hour, 5 hours would overshoot, so
    /// 40 HP are restored and the fraction is 1; 3 hours restore 30 and give a fraction of 0.9.
    /// </summary>
    private static float GetPriceForHealPerson(CharacterHealService service, Person person, int hours, out float afterHealingHPCoefficient, out float repairAmount)
    {
        float overHealAmount = hours * service.HpAmountPerHour;
        float internalRapairAmount;

        float personHp = person.HP;
        float baseHp = person.BaseHP;

        float personAfterRepair = personHp + overHealAmount;
        if (personAfterRepair > baseHp)
        {
            afterHealingHPCoefficient = 1;
            internalRapairAmount = baseHp - personHp;
        }
        else
        {
            float afterRepairVirtual = personHp + overHealAmount;
            afterHealingHPCoefficient = afterRepairVirtual / baseHp;
            internalRapairAmount = overHealAmount;
        }

        repairAmount = internalRapairAmount;

        // Rounds half up to an integer: 40 HP at 0.1 per HP gives 4, and 45 gives (int)5.0 = 5.
        int cost = (int)(internalRapairAmount * service.CostPerHP + 0.5f);

        return cost;
    }
}
