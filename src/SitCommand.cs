/*
 * Always-enabled command that sets the actor's pose to sitting when pressed; SetActor must run
 * first because Execute uses the actor without a check.
 */
using UnityEngine;

public class SitCommand : BaseActionPanelCommand
{
    private PersonController _actor;

    public override void Execute()
    {
        _actor.Model.Pose = ETacticalPointSlotPose.Sit;
    }

    public override bool IsEnabled
    {
        get { return true; }
    }

    public override void SetActor(PersonController actor)
    {
        _actor = actor;
    }

    public override Sprite Icon
    {
        get { return SpecialModifiersGUI.Context.sitActionButtonIcon; }
    }
}
