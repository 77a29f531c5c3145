/*
 * Sends the selected, living actor to detach a clicked joint through the GOAP planner; clicks on
 * other kinds of object fall through to the base behaviour.
 */
using UnityEngine;

internal class DetachClickVisitor : BaseClickVisitor
{
    public override void Visit(JointController joint)
    {
        // With a dead actor or no actor the click does nothing: there is no deselect, and this
        // visitor stays current.
        if (Actor != null && Actor.Model.Hp > 0)
        {
            int actorID = Actor.Model.Id;
            Singleton<ActionCursorManager>.instance.SetCursor(joint.Model, actorID, Vector3.zero);
            Singleton<GOAP.Planner>.instance.Detach(Actor.Model, joint.Model, (Character o) =>
            {
                Singleton<ActionCursorManager>.instance.HideCursor(actorID);
            });
            Deselect();
        }
    }
}
