/// <summary>
/// Index of a tactical point's view among its view URIs: the view it starts with, and the stripped
/// view it switches to once destroyed.
/// </summary>
public enum ETacticalPointView
{
    Default = 0,
    Stripped = 1
}
