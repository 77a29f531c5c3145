/// <summary>
/// Keys of the attitudes an organization keeps by person uid: Trust is its attitude toward the
/// player, kept under uid 0.
/// </summary>
public static class EConnectionType
{
    public const int Trust = 0;
}
