/// <summary>
/// Accessibility of a tactical point from a waypoint, as stored in WaypointEditorTacticalPoint.accessibility.
/// </summary>
public enum EPointAccessibility
{
    Nowhere = 0,
    ForPlayer = 1,
}
