/*
 * Gives ISelectionVisitor a do-nothing default: every Select overload and Deselect are empty until
 * overridden, so each visitor handles only the targets it needs. It also supplies shared helpers.
 * These show or hide the user train's carriage grids and the warehouse grid, hand an ally click
 * over to the default visitor, and hide action cursors from completion callbacks.
 * EmptySelectionVisitor below never holds an actor.
 */
using UnityEngine;

public abstract class BaseSelectionVisitor : ISelectionVisitor
{
    protected BaseSelectionVisitor()
	{
    }
    public virtual void Reset() { }

    public virtual void Deselect(bool onlyDead = false) { }

    public virtual PersonController Actor { get; set; }

    public virtual void Select(PersonController person, bool handleDoubleClick = true) { }
    public virtual void Select(TurretController turret) {}
    public virtual void Select(BigTurretController turret) {}
    public virtual void Select(TransportController transport) {}
    public virtual void Select(TacticalPointController tacticalPoint) {}
    public virtual void Select(FixPointController fixPoint) {}
    public virtual void Select(FireController fire) {}
    public virtual void Select(TenderController tender) {}
    public virtual void Select(Ground ground) {}
    public virtual void Select(Building building) {}
    public virtual void Select(StationCarriageController carriage) {}
    public virtual void Select(EconomyItemController item) {}
    public virtual void Select(BigItemController item) {}
    public virtual void Select(ChestController chest) {}
    public virtual void Select(EconomyPileController economyPile) {}
    public virtual void Select(WorldMapTownController worldMapTown) {}
    public virtual void Select(WorldMapNodeController worldMapNode) {}
    public virtual void Select(ButtonController button) {}

    /// <summary>
    /// When a non-enemy character other than the current actor is clicked, this cancels the pending
    /// command and replays the click on the default visitor, so the ally gets selected. The holders
    /// must be reset before CurrentSelectionVisitor is read, or the click would come back to this
    /// visitor.
    /// </summary>
    protected void CheckAllySelectedActor( PersonController personController ) {
        if ( personController.Model != null && !personController.Model.IsEnemy && Actor != null && personController != Actor ) {
            UIManager.instance.ActionPanelView.SetActionCommand( Actor, null );

            ActionVisitorHolder.ResetToDefault();
            SelectionVisitorHolder.ResetToDefault();
            SelectionVisitorHolder.CurrentSelectionVisitor.Select( personController );
        }
    }

    protected virtual void ShowTrainGrid( PersonController actor ) {
        Train userTrain = Train.userTrain;
        if ( userTrain != null ) {
            for ( int i = 0, count = userTrain.Count; i < count; i++ ) {
                Carriage carriage = userTrain.Carriages[i];
                // && binds tighter than ||. A grid lights up when the actor is on a carriage, or
                // the train has crew space and the actor is crew, or it has passenger space and
                // the actor is a passenger. The test does not depend on the carriage, so every
                // carriage gets the same marker.
                if ( actor.Model.IsConnectedToCarriage || userTrain.TrainHaveSpaceForCrew && actor.Model.IsCrewMember || userTrain.TrainHaveSpaceForPassenger && actor.Model.IsPassenger ) {
                    carriage.Grid.GridVisibility = MarkerType.Character;
                } else {
                    carriage.Grid.GridVisibility = MarkerType.None;
                }
            }
        }
    }

    protected void HideTrainGrid() {
        Train userTrain = Train.userTrain;
        if ( userTrain != null ) {
            for ( int i = 0, count = userTrain.Count; i < count; i++ ) {
                Carriage carriage = userTrain.Carriages[i];
                carriage.Grid.GridVisibility = MarkerType.None;
            }
        }
    }

    /// <summary>
    /// The warehouse grid is touched only when a station and a warehouse grid both exist; the train
    /// grids are hidden in any case.
    /// </summary>
    protected void TurnGridOff() {
        if ( Station.Instance != null && ItemManager.WarehouseGrid != null ) {
            ItemManager.WarehouseGrid.GridVisibility = MarkerType.None;
        }

        HideTrainGrid();
    }

    /// <summary>
    /// Does nothing when no ActionCursorManager exists. Callers pass the actor id under which they
    /// set the cursor.
    /// </summary>
    protected static void HideCursor( int id ) {
        if ( Singleton<ActionCursorManager>.instance != null ) {
            Singleton<ActionCursorManager>.instance.HideCursor( id );
        }
    }
}

/// <summary>
/// A selection visitor that ignores every click: Actor always reads null, and assignments are
/// dropped.
/// </summary>
public class EmptySelectionVisitor : BaseSelectionVisitor
{
	public EmptySelectionVisitor()
	{
	}

    public override void Reset()
    {
    }

	public override PersonController Actor
	{
		get
		{
			return null;
		}
		set
		{
		}
	}
}
