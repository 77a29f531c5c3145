/// <summary>
/// Shows the TurretTarget cursor while active, setting it after the base enter logic and restoring
/// Default before the base exit logic.
/// </summary>
public class TurretAttackHoverVisitor : TurretHoverVisitor
{
    public override void OnEnter()
    {
        base.OnEnter();

        CursorManager.instance.SetAsDefault(ECursorType.TurretTarget);
        CursorManager.instance.SetCursor(ECursorType.TurretTarget, true);
    }

    public override void OnExit()
    {
        CursorManager.instance.SetAsDefault(ECursorType.Default);
        CursorManager.instance.SetCursor(ECursorType.Default, true);

        base.OnExit();
    }
}
