/// <summary>
/// Always-enabled command with the exit icon; Execute and SetActor are empty, so the button is
/// shown but never acts.
/// </summary>
public class JointFixCommand : BaseActionPanelCommand
{
    public override void Execute() { }

    public override bool IsEnabled
    {
        get { return true; }
    }

    public override void SetActor(PersonController actor) { }

    public override UnityEngine.Sprite Icon
    {
        get { return SpecialModifiersGUI.Context.exitActionButtonIcon; }
    }
}
