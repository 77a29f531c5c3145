/*
 * Always-enabled command that sets the actor's pose to standing when pressed; SetActor must run
 * first because Execute uses the actor without a check.
 */
using UnityEngine;

public class StandCommand : BaseActionPanelCommand
{
    private PersonController _actor;

    public override void Execute()
    {
        _actor.Model.Pose = ETacticalPointSlotPose.Stand;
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
        get { return SpecialModifiersGUI.Context.standActionButtonIcon; }
    }
}
