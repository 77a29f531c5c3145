/// <summary>
/// Display states of an event panel item: collapsed, expanded or full.
/// </summary>
public enum EventPanelItemState
{
    Collapsed,
    Expanded,
    Full,
}
