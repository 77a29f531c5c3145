/*
 * Placeholder command with the empty icon; it is always enabled and does nothing when executed.
 */
using UnityEngine;

public class EmptyCommand : BaseActionPanelCommand
{
    public override Sprite Icon
    {
        get { return SpecialModifiersGUI.Context.emptyIcon; }
    }

    public override void Execute() { }

    public override bool IsEnabled
    {
        get { return true; }
    }
}
