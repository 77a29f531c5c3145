/// <summary>
/// Fire sizes: no fire, small or big; None aliases NoFire, so both equal 0.
/// </summary>
public enum FireType
{
    NoFire,
    Small,
    Big,
    None = NoFire,
}
