/// <summary>
/// Comparison direction for a power check: more than or less than.
/// </summary>
public enum ExpectedPower
{
    MoreThan,
    LessThan,
}
