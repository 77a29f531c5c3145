/*
 * Serializable payment entry with a type, a display name and inspector tooltip text; Clone makes a
 * shallow member-wise copy.
 */
using System;
using UnityEngine;

[Serializable]
public class PaymentStatisticContext : ICloneable
{
    public EPayment type;
    public string Name = "Payment name";
    [TextArea(3, 5)]
    public string toolTipText = "tool tip text";
    public object Clone()
    {
        return this.MemberwiseClone();
    }
}
