/*
 * Sets whether the world-map scene allows NPC interaction, then completes at once.
 */
using UnityEngine;

public class SetNPCInteractive : GameAction
{
    public bool canInteractWithNPC = false;

    public override GameActionType Actiontype
    {
        get
        {
            return GameActionType.Common;
        }
    }

    protected override void InitializeInternal()
    {
        if (BaseGameScene<WorldMapScene>.instance != null)
        {
            BaseGameScene<WorldMapScene>.instance.CanInteractWithNPC = canInteractWithNPC;
        }
        else
        {
            // Without a world-map scene the step disables itself and changes nothing.
            isEnabled = false;
        }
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
