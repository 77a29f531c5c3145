/*
 * Shows a tutorial tooltip with text at (x, y, 0) when initialized and completes at once; this
 * action does not hide it.
 */
using UnityEngine;

public class ShowToolTipAction : GameAction
{
    public float x;
    public float y;
    [Multiline]
    public string text;

    public override GameActionType Actiontype
    {
        get
        {
            return GameActionType.UIAction;
        }
    }

    protected override void InitializeInternal()
    {
        UIManager.instance.ToolTipManager.ShowTutorialToolTip(new Vector3(x, y, 0f), text);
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
