/// <summary>
/// Five slider point positions, from far back to far forward; NumberOf equals their count, 5.
/// </summary>
public enum ESliderPointType
{
    FarBack,
    NearestBack,
    Central,
    NearestForward,
    FarForward,
    NumberOf,
}
