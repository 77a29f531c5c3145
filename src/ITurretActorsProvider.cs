/// <summary>
/// Supplies the characters serving a turret: a hard worker and a cannoneer.
/// </summary>
public interface ITurretActorsProvider
{
    Character GetHardWorker();
    Character GetCannoneer();
}
