/// <summary>
/// Copies canOpenDialog into the character panel's CanOpenPersonDialog at initialization and
/// completes on the first check.
/// </summary>
public class SetCharacterShowDialog : GameAction
{
    public bool canOpenDialog;

    public override GameActionType Actiontype
    {
        get { return GameActionType.Common; }
    }

    protected override void InitializeInternal()
    {
        UIManager.instance.CharacterPanel.CanOpenPersonDialog = canOpenDialog;
    }

    public override bool IsComplete
    {
        get
        {
            return true;
        }
    }

    public override void UpdateAction(float dt)
    {

    }
}
