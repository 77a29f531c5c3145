/*
 * Gives cursor and outline feedback while choosing a melee target; entering and exiting change
 * nothing. Hovering a person outlines it, with the knife cursor, only if it is an enemy connected
 * to a carriage. Any other person, and every transport or tactical point, gets the disabled cursor
 * instead. Each HoverEnd here restores the Default cursor, and the person variant also resets the
 * view's hover state and outline.
 */
using UnityEngine;

public class MeleeAttackHoverVisitor : BaseHoverVisitor
{
	public override void OnEnter()
	{
	}

	public override void OnExit()
	{
	}

	public override void HoverStart( PersonController hoveredActor )
	{
		hoveredActor.View.OnHoverStart();

		Color color = hoveredActor.Model.IsEnemy ? Color.red : Color.green;
		color *= 0.8f;

		var data = new HoverOptions
		{
			mainColor = Color.white,
			outlineColor = color,
			shader = _outlineInvFillShader,
			outlineSize = OutlineFillSize
		};
		// An ally, or an enemy not connected to a carriage, gets the disabled cursor and no
		// outline, though HoverEnd still calls OnHoverEnd for it.
		if ( hoveredActor.Model.IsEnemy && hoveredActor.Model.IsConnectedToCarriage )
		{
			CursorManager.instance.SetCursor( ECursorType.Knife, false );
			OnHoverStart( hoveredActor.View.gameObject, data );
		}
		else
		{
			CursorManager.instance.SetCursor( ECursorType.Disabled, false );
		}
	}

	public override void HoverEnd( PersonController person )
	{
		person.View.OnHoverEnd();
		CursorManager.instance.SetCursor( ECursorType.Default, false );
		OnHoverEnd( person.View.gameObject );
	}

	public override void HoverStart( TransportController transportController )
	{
		CursorManager.instance.SetCursor( ECursorType.Disabled, false );
	}

	public override void HoverEnd( TransportController transportController )
	{
		CursorManager.instance.SetCursor( ECursorType.Default, false );
	}

	public override void HoverStart( TacticalPointController tacticalPoint )
	{
		CursorManager.instance.SetCursor( ECursorType.Disabled, false );
	}

	public override void HoverEnd( TacticalPointController tacticalPoint )
	{
		CursorManager.instance.SetCursor( ECursorType.Default, false );
	}
}
