/*
 * Runs the command heal. A click on a friendly character who is connected to a carriage and is not
 * the actor sends the actor to heal it through the GOAP planner, as long as the actor has medkit
 * HP left. Every click then deselects.
 */
using UnityEngine;

internal class HealClickVisitor : BaseClickVisitor
{
        public override void Visit(PersonController patient)
        {
            if (Actor != null && patient != Actor && patient.Model.IsConnectedToCarriage && !patient.Model.IsEnemy)
            {
                // Zero or negative medkit HP only shows a message; the click still deselects
                // below.
                if (Actor.Model.MedkitHp <= 0f)
                {
                    Actor.View.OnNotEnoughtMedKit();
                }
                else
                {
                    int actorID = Actor.Model.Id;
                    Singleton<ActionCursorManager>.instance.SetCursor(patient.Model, actorID, Vector3.zero);
                    Singleton<GOAP.Planner>.instance.Heal(Actor.Model, patient.Model, (Character onComplete) =>
                    {
                        // The cursor is hidden only while the ActionCursorManager instance exists.
                        if (Singleton<ActionCursorManager>.instance != null)
                            Singleton<ActionCursorManager>.instance.HideCursor(actorID);
                    });
                }
            }
            Deselect();
        }

}
