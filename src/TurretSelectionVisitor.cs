/*
 * Visitor active while a turret is being operated or targeted. Clicking a friendly,
 * player-controlled person, or a turret whose operator is one, leaves turret mode and hands that
 * person to the default selection visitor.
 */
using UnityEngine;

public class TurretSelectionVisitor : BaseSelectionVisitor
{
	public TurretController TurretController { get; set; }

	public override void Select(PersonController person, bool handleDoubleClick = true)
	{
		if (!person.Model.IsEnemy && !person.Model.IsAIControlled)
		{
			Deselect();
			// Both holders are reset before Select, so CurrentSelectionVisitor is the default
			// visitor rather than this one.
			SelectionVisitorHolder.ResetToDefault();
			ActionVisitorHolder.ResetToDefault();
			SelectionVisitorHolder.CurrentSelectionVisitor.Select(person, true);
		}
	}

	public override void Select(TurretController turretController)
	{
		PersonController @operator = turretController.Operator;
		if (@operator != null && !@operator.Model.IsEnemy && !@operator.Model.IsAIControlled)
		{
			Deselect();
			SelectionVisitorHolder.ResetToDefault();
			ActionVisitorHolder.ResetToDefault();
			SelectionVisitorHolder.CurrentSelectionVisitor.Select(@operator, true);
		}
	}

	public override void Deselect(bool onlyDead = false)
	{
		if (Actor != null)
		{
			if (onlyDead)
			{
				// With onlyDead, the actor stays selected and the panel stays open when its parent
				// carriage has a parent id other than -1.
				Carriage byId = Singleton<CarriageManager>.instance.GetById(Actor.Model.ParentId);
				if (byId != null && byId.ParentId != -1)
				{
					return;
				}
			}
			Actor.Selected = false;
		}
		if (UIManager.IsAlive)
		{
			UIManager.instance.ActionPanelView.Hide();
		}
		TurnGridOff();
		Actor = null;
	}
}
