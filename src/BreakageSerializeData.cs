/*
 * Serializable pair of a breakage index and a whole number of hours.
 */
using System;

[Serializable]
public class BreakageSerializeData
{
    public int index;
    public int timeHours;
}
