/// <summary>
/// Marks a spawn point as off, or as spawning characters or enemies.
/// </summary>
public enum ESpawnPointType
{
    Off,
    Character,
    Enemy,
}
