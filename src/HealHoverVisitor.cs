/*
 * Provides cursor and outline feedback for the heal action. The heal cursor becomes the default on
 * enter, and Default is restored on exit. Hovering a person outlines it red for enemies or green
 * otherwise. The heal cursor is re-applied only when the selected actor is someone else whose
 * HealSkill can heal them. HoverEnd clears the outline and shows the Default cursor.
 */
using UnityEngine;

public class HealHoverVisitor : BaseHoverVisitor
{
	public override void OnEnter()
	{
		CursorManager.instance.SetAsDefault( ECursorType.Heal );
		CursorManager.instance.SetCursor( ECursorType.Heal, false );
	}

	public override void OnExit()
	{
		CursorManager.instance.SetAsDefault( ECursorType.Default );
		CursorManager.instance.SetCursor( ECursorType.Default );
	}

	public override void HoverStart( PersonController hoveredActor )
	{
		Color color = hoveredActor.Model.IsEnemy ? Color.red : Color.green;
		color *= 0.8f;

		var data = new HoverOptions
		{
			mainColor = Color.white,
			outlineColor = color,
			shader = _outlineInvFillShader,
			outlineSize = OutlineFillSize
		};
		hoveredActor.View.OnHoverStart();
		// The selected actor is dereferenced directly, so a current selection with an actor must
		// exist while this visitor handles hovers.
		var person = SelectionVisitorHolder.CurrentSelectionVisitor.Actor;
		// Healing oneself is excluded by comparing models. When the check fails, the cursor is
		// left unchanged.
		if ( person.Model != hoveredActor.Model && person.Model.HealSkill.CanHeal( hoveredActor.Model ) )
		{
			CursorManager.instance.SetCursor( ECursorType.Heal, false );
		}

		OnHoverStart( hoveredActor.View.gameObject, data );
	}

	public override void HoverEnd( PersonController person )
	{
		person.View.OnHoverEnd();
		CursorManager.instance.SetCursor( ECursorType.Default, false );
		OnHoverEnd( person.View.gameObject );
	}
}
