/*
 * Defines one kind of breakage, edited in the Unity inspector. Each effect is a 0–1 rate: speed
 * loss, power loss, coal increase and HP loss. It also holds a draw weight, repair cost and time
 * as fractions of the holder's base values, and a danger level. FixPrice and FixTimeHours scale
 * the shared Holder values, and Description and ToString render the rates as text.
 */
using System;
using System.Text;
using UnityEngine;

[Serializable]
public class CarriageBreakageContext : ICloneable
{
    /// <summary>
    /// Declaration order matters: GetIconColor compares levels numerically, so Hight must stay last
    /// to rank highest.
    /// </summary>
    public enum EDangerLevel
    {
        Low,
        Medium,
        Hight
    }

    public string Name = "NewBreakage";
    public string description = "Empty description";
    [Range(0, 1)]
    public float probability;
    [Range(0, 1), Header("Influence")]
    public float speedLossRate;
    [Range(0, 1)]
    public float powerLossRate;
    [Range(0, 1)]
    public float coalConsumptionIncreasesRate;
    [Range(0, 1)]
    public float hpDecreaseRate;
    [Range(0, 1), Header("Expenses")]
    public float fixPriceRate;
    [Range(0, 1)]
    public float fixTimeRate;
    [Header("Common")]
    public EDangerLevel dangerLevel;

    /// <summary>
    /// Copies field by field into a new instance, so changing the clone leaves this definition
    /// untouched.
    /// </summary>
    public object Clone()
    {
        return new CarriageBreakageContext()
        {
            Name = Name,
            description = description,
            probability = probability,
            speedLossRate = speedLossRate,
            powerLossRate = powerLossRate,
            coalConsumptionIncreasesRate = coalConsumptionIncreasesRate,
            hpDecreaseRate = hpDecreaseRate,
            fixPriceRate = fixPriceRate,
            fixTimeRate = fixTimeRate,
            dangerLevel = dangerLevel
        };
    }

    /// <summary>
    /// Example: a holder fixPrice of 500 with fixPriceRate 0.2 gives 100.
    /// </summary>
    public float FixPrice
    {
        get
        {
            CarriageBreakageHolder holder = CarriageBreakage.Holder;
            return holder.fixPrice * fixPriceRate;
        }
    }

    public int FixTimeHours
    {
        get
        {
            CarriageBreakageHolder holder = CarriageBreakage.Holder;
            // The cast truncates: 10 hours × 0.35 = 3.5 becomes 3, and a rate of 0.05 over 10
            // hours becomes 0.
            return (int)(holder.fixTimeHours * fixTimeRate);
        }
    }

    /// <summary>
    /// Lists only the non-zero speed, power and coal rates, one per line. Losses get a minus sign
    /// and the coal increase a plus. hpDecreaseRate is not shown.
    /// </summary>
    public string Description
    {
        get
        {
            StringBuilder builder = new StringBuilder();

            bool lineExistst = false;
            string line;
            if (MathHelper.IsNotZero(speedLossRate))
            {
                line = "Speed breakage".Localize(ELCategory.GameLogic) + ": -" + UIHelper.PercentToString(speedLossRate, true);
                builder.Append(line);
                lineExistst = true;
            }
            if (MathHelper.IsNotZero(powerLossRate))
            {
                if (lineExistst)
                {
                    builder.Append(Environment.NewLine);
                }
                line = "Power breakage".Localize(ELCategory.GameLogic) + ": -" + UIHelper.PercentToString(powerLossRate, true);
                builder.Append(line);
                lineExistst = true;
            }
            if (MathHelper.IsNotZero(coalConsumptionIncreasesRate))
            {
                if (lineExistst)
                {
                    builder.Append(Environment.NewLine);
                }
                line = "Coal consumption breakage".Localize(ELCategory.GameLogic) + ": +" + UIHelper.PercentToString(coalConsumptionIncreasesRate, true);
                builder.Append(line);
            }
            return builder.ToString();
        }
    }

    /// <summary>
    /// Unlike Description, this prints all four rates, including zeros and the HP rate.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(Name);
        builder.Append(", Speed: " + UIHelper.PercentToString(speedLossRate, true));
        builder.Append(", Power: " + UIHelper.PercentToString(powerLossRate, true));
        builder.Append(", Coal: " + UIHelper.PercentToString(coalConsumptionIncreasesRate, true));
        builder.Append(", HP: " + UIHelper.PercentToString(hpDecreaseRate, true));
        return builder.ToString();
    }
}
