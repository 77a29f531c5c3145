/// <summary>
/// Four turret variants, Default, Cell, Gatling and DynamicGatling, numbered 0 to 3.
/// </summary>
public enum ETurretTragetKind
{
    Default,
    Cell,
    Gatling,
    DynamicGatling,
}
