/// <summary>
/// Whether a tooltip is attached to a UI element or to a collider.
/// </summary>
public enum EToolTipType
{
    UI,
    Collider,
}
