/// <summary>
/// Command bound to a TurretController through SetActor and run by Select.
/// </summary>
public interface ISelectInteractiveCommand
{
    void SetActor(TurretController actor);
    void Select();
}
