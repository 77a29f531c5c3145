/*
 * Targets the instant-heal ability. A click on another non-enemy character whom the actor's heal
 * skill accepts queues an instant heal, marks the patient with a cursor and ends the ability mode.
 */
using GOAP;

public class HealAbilitySelectionVisitor : BaseAbilitySelectionVisitor
{
	public HealAbilitySelectionVisitor()
	{
	}

	public override void Select(PersonController patient, bool handleDoubleClick = true)
	{
		if (Actor != null && patient != Actor)
		{
			bool patientIsntEnemy = !patient.Model.IsEnemy;
			if (patientIsntEnemy)
			{
				bool actorCanHeal = Actor.Model.HealSkill.CanHeal(patient.Model);
				if (actorCanHeal)
				{
					int ownerInstanceID = Actor.Model.Id;
					ActionCursorManager.instance.SetCursor(patient.Model, ownerInstanceID);
					Planner.instance.AbilityInstantHeal(
						character: Actor.Model,
						patient: patient.Model,
						onComplete: (Character o) =>
						{
							HideCursor(ownerInstanceID);
						}
					);

					StopAction();
				}
				else
				{
					// If the skill refuses the patient, the view shows can't-heal feedback and the
					// mode stays on. Clicks on the actor itself or on enemies are ignored.
					Actor.View.OnCantHeal();
					return;
				}
			}
		}
	}
}
