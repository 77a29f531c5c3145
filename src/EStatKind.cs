/// <summary>
/// Whether a stat value is stored as an integer or as a floating-point number.
/// </summary>
public enum EStatKind
{
    INT,
    FLOAT,
}
