/*
 * Drives cursor, outline and hit-chance feedback while a ranged attack is being aimed. Entering
 * sets the enemy cursor as both default and current, and exiting restores Default. Hovering a
 * person outlines it red for enemies or green otherwise. While the pointer stays on an enemy, the
 * hit panel is refreshed for the selected actor if it carries a ranged weapon. Transports and
 * tactical points also feed that panel, and each HoverEnd shown here hides it again by calling
 * DrawHitPanel with no arguments.
 */
using UnityEngine;

public class AttackHoverVisitor : BaseHoverVisitor
{
	public override void OnEnter()
	{
		CursorManager.instance.SetAsDefault( ECursorType.Enemy );
		CursorManager.instance.SetCursor( ECursorType.Enemy );
	}

	public override void OnExit()
	{
		CursorManager.instance.SetAsDefault( ECursorType.Default );
		CursorManager.instance.SetCursor( ECursorType.Default );
	}

	public override void HoverStart( PersonController hoveredActor )
	{
		hoveredActor.View.OnHoverStart();

		Color color = hoveredActor.Model.IsEnemy ? Color.red : Color.green;
		// Unity scales all four channels, alpha included, so red (1,0,0,1) becomes (0.8,0,0,0.8).
		color *= 0.8f;

		var data = new HoverOptions
		{
			mainColor = Color.white,
			outlineColor = color,
			shader = _outlineInvFillShader,
			outlineSize = OutlineFillSize
		};

		OnHoverStart( hoveredActor.View.gameObject, data );
	}

	public override void Hover( PersonController hoveredActor )
	{
		// The panel is drawn only when a selection exists, the hovered person is an enemy and the
		// selected actor has a ranged weapon. Nothing is cleared here; hiding is left to HoverEnd.
		if ( SelectionVisitorHolder.CurrentSelectionVisitor != null )
		{
			var actor = SelectionVisitorHolder.CurrentSelectionVisitor.Actor;
			if ( hoveredActor.Model.IsEnemy && actor != null && actor.Model.RangedWeapon != null )
			{
				DrawHitPanel( actor.Model, hoveredActor );
			}
		}
	}

	public override void HoverEnd( PersonController person )
	{
		person.View.OnHoverEnd();
		DrawHitPanel();
		OnHoverEnd( person.View.gameObject );
	}

	public override void HoverStart( TransportController transportController )
	{
		var actor = SelectionVisitorHolder.CurrentSelectionVisitor.Actor;
		if ( actor != null && actor.Model.RangedWeapon != null )
		{
			DrawHitPanel( actor.Model, transportController );
		}
	}

	public override void HoverEnd( TransportController transportController )
	{
		DrawHitPanel();
	}

	public override void HoverStart( TacticalPointController tacticalPoint )
	{
		var actor = SelectionVisitorHolder.CurrentSelectionVisitor.Actor;
		if ( actor != null && actor.Model.RangedWeapon != null )
		{
			DrawHitPanel( actor.Model, tacticalPoint );
		}

		// Tactical points are outlined whether or not the panel was drawn, using the plain outline
		// shader and size with a white tint dimmed to 0.9.
		var data = new HoverOptions
		{
			mainColor = Color.white * 0.9f,
			outlineColor = Color.red * 0.8f,
			shader = _outlineShader,
			outlineSize = OutlineSize
		};

		OnHoverStart( tacticalPoint.View.gameObject, data );
	}

	public override void HoverEnd( TacticalPointController tacticalPoint )
	{
		DrawHitPanel();
		OnHoverEnd( tacticalPoint.View.gameObject );
	}

	/// <summary>
	/// The action scene's hit chance panel; with no arguments it is hidden.
	/// </summary>
	private static void DrawHitPanel( Character actor = null, ICollideProvider target = null )
	{
		ActionSceneHoverVisitor.DrawHitPanel( actor, target );
	}
}
