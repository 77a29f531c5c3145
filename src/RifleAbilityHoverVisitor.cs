/// <summary>
/// Reuses the ranged-attack hover behaviour unchanged, only making Sniper3 the default and current
/// cursor on enter.
/// </summary>
public class RifleAbilityHoverVisitor : AttackHoverVisitor
{
    public override void OnEnter()
    {
        CursorManager.instance.SetAsDefault( ECursorType.Sniper3 );
        CursorManager.instance.SetCursor( ECursorType.Sniper3 );
    }

    public override void OnExit()
    {
        CursorManager.instance.SetAsDefault( ECursorType.Default );
        CursorManager.instance.SetCursor( ECursorType.Default );
    }
}
