/// <summary>
/// Chooses between metric and American units of measure.
/// </summary>
public enum EUnitsSystem
{
    Metric,
    American,
}
