/// <summary>
/// Three ship types: a sailing ship, a small steamship and a steamship.
/// </summary>
public enum EWMShipType
{
    SailingShip,
    SteamshipSmall,
    Steamship,
}
