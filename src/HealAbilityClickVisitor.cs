/*
 * Uses the selected actor's heal ability on a clicked friendly character other than the actor,
 * when HealSkill allows it. Whatever the outcome, base.Visit then stops the action. Here that also
 * disables the heal ability and restores the default visitor.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealAbilityClickVisitor : BaseClickVisitor
{
	public override void Visit(PersonController patient)
	{
		if (Actor != null && patient != Actor && !patient.Model.IsEnemy)
		{
			if (Actor.Model.HealSkill.CanHeal(patient.Model))
			{
				int actorID = Actor.Model.Id;
				Singleton<ActionCursorManager>.instance.SetCursor(patient.Model, actorID, Vector3.zero);

                Singleton<GOAP.Planner>.instance.AbilityInstantHeal(Actor.Model, patient.Model, (Character o) =>
				{
					Singleton<ActionCursorManager>.instance.HideCursor(actorID);
				});


				Deselect();
			}
			else
			{
				// The actor stays selected after this message; only the stop below runs.
				Actor.View.OnCantHeal();
			}
		}
		base.Visit(patient);
	}

    protected override void StopAction()
    {
        var character = GetActor();
        if (character != null)
            character.Model.HealSkill.Ability.IsAbilityEnabled = false;
        ClickVisitorHolder.SetDefault();
    }
}
