/*
 * Base class for click visitors. A clicked object calls back the Visit overload for its own type,
 * and most overloads here end the current mode through StopAction, which restores
 * ClickVisitorHolder's default visitor. The selected character is kept in one static field, so
 * every visitor instance reads and writes the same actor. That includes the factory-cached ability
 * visitors and the default visitor. Reading Actor checks that the character still exists in
 * CharacterManager and, if it doesn't, stops the action and yields null. Deselect clears the
 * selection, hides the warehouse and train grids, stops the action and clears the actor, in that
 * order.
 */
using UnityEngine;

public enum EClickVisitorState
{
	StationClickVisitor,
	GameClickVisitor,
	WorldMapClickVisitor
}

public abstract class BaseClickVisitor : IVisitor
{

	protected float lastTimeCkicked = 0f;
	/// <summary>
	/// Static, so assigning Actor on any visitor changes the actor that every other visitor sees.
	/// </summary>
	protected static PersonController _actor;

	protected BaseClickVisitor()
	{
		LifetimeManager.SetValue(this, string.Empty);
	}

	/// <summary>
	/// Reading this has a side effect: when the actor is missing or no longer a valid entity,
	/// StopAction runs and the current visitor reverts to the default. StopAction overrides
	/// therefore read GetActor, not Actor, because an invalid actor would otherwise make the getter
	/// and StopAction call each other without end.
	/// </summary>
	public PersonController Actor
	{
		get
		{
		    if (_actor == null || Singleton<CharacterManager>.instance == null || !Singleton<CharacterManager>.instance.EntityIsValid(_actor.Model.Id))
		    {
		        StopAction();
				return null;
		    }

		    return _actor;
		}
		set
		{
			_actor = value;
			if (SpecialModifiers.Context.enableDebugTools && _actor != null)
			{
				UIDebugPanel.selectedCharacter = value.Model;
			}
			// Runs after the debug panel update, and also runs when value is null, as it is when
			// Deselect clears the actor.
			OnSetActor(_actor);
		}
	}

	protected virtual void OnSetActor(PersonController actor)
	{
	}

	/// <summary>
	/// Returns the raw field, without the validity check and without the StopAction side effect.
	/// </summary>
	public PersonController GetActor()
	{
		return _actor;
	}

	public TurretController Turret { get; set; }

	public TacticalPointController TacticalPoint { get; set; }

	public virtual void Reset(bool onlyDead = false)
	{
		Deselect(onlyDead);
	}

	public virtual void Init(PersonController actor)
	{
		Actor = actor;
	}

	public virtual void Visit(PersonController person)
	{
		StopAction();
	}

	public virtual void Visit(TransportController transport)
	{
		StopAction();
	}

	public virtual void Visit(TacticalPointController tacticalPoint)
	{
		TacticalPoint = tacticalPoint;
		StopAction();
	}

	public virtual void Visit(CarriageCellInfo cellInfo)
	{
		StopAction();
	}

	public virtual void Visit(JointController joint)
	{
		StopAction();
	}

	public virtual void Visit(FixPointController fixPoint)
	{
		StopAction();
	}

	public virtual void Visit(FireController fire)
	{
		StopAction();
	}

	public virtual void Visit(TenderController fireInfo)
	{
		StopAction();
	}

	public virtual void Visit(HealZoneController healZone)
	{
		StopAction();
	}

	public virtual void Visit(TurretController turret)
	{
		Turret = turret;
		StopAction();
	}

	public virtual void Visit(BigTurretController turret)
	{
		StopAction();
	}

	public virtual void Visit(Ground ground)
	{
		StopAction();
	}

	/// <summary>
	/// Unlike most overloads, this one and the other empty ones leave the current visitor in place.
	/// </summary>
	public virtual void Visit(Building building)
	{
	}

	public virtual void Visit(HealZoneSlotCellInfo cellInfo)
	{
		StopAction();
	}

	public virtual void Visit(StationCarriageController carriageController)
	{
	}

	public virtual void Visit(EconomyItemController itemController)
	{
	}

	public virtual void Visit(BigItemController item)
	{
	}

	public virtual void Visit(EconomyPileController economyPile)
	{
	}

	public virtual void Visit(ChestController chestController)
	{
	}

	public virtual void Visit(WorldMapTownController worldMapTown)
	{
    }

    protected virtual void ShowTrainGrid(PersonController actor)
    {
      Train userTrain = Train.userTrain;
      if (userTrain != null)
      {
        for (int index = 0, count = userTrain.Count; index < count; ++index)
        {
          Carriage carriage = userTrain.Carriages[index];
          // && binds tighter than ||, so the test is: connected, or crew with crew space, or
          // passenger with passenger space. The test doesn't depend on the carriage, so all
          // carriages get the same marker.
          if ( actor.Model.IsConnectedToCarriage ||
              (userTrain.TrainHaveSpaceForCrew && actor.Model.IsCrewMember || userTrain.TrainHaveSpaceForPassenger && actor.Model.IsPassenger))
            carriage.Grid.GridVisibility = MarkerType.Character;
          else
            carriage.Grid.GridVisibility = MarkerType.None;
        }
      }
    }

    protected void HideTrainGrid()
    {
      Train userTrain = Train.userTrain;
      if (userTrain == null)
        return;

      for (int index = 0, count = userTrain.Count; index < count; ++index)
        userTrain.Carriages[index].Grid.GridVisibility = MarkerType.None;
    }

    protected void TurnGridOff()
    {
      if (Station.Instance != null && ItemManager.WarehouseGrid != null)
        ItemManager.WarehouseGrid.GridVisibility = MarkerType.None;

      HideTrainGrid();
    }

    public virtual void Deselect(bool onlyDead = false)
    {
		if (Actor != null)
        {
            // With onlyDead set, an actor whose parent carriage exists and has a ParentId other
            // than -1 stays selected, and nothing else in Deselect runs.
            if (onlyDead)
            {
                Carriage _carriage = Singleton<CarriageManager>.instance.GetById(Actor.Model.ParentId);
                if (_carriage != null && _carriage.ParentId != -1)
                {
                    return;
                }
            }
			Actor.Selected = false;
        }

        // Runs even when no actor is selected.
        TurnGridOff();
		StopAction();
		// Goes through the setter, so OnSetActor receives null.
		Actor = null;
    }

	protected virtual void StopAction()
	{
		ClickVisitorHolder.SetDefault();
	}

	public virtual bool EmulateDragStart
	{
	    get { return true; }
	}

	/// <summary>
	/// Buttons are clicked directly, without StopAction, so the current visitor stays active.
	/// </summary>
	public virtual void Visit(ButtonController button)
	{
		button.Click();
	}

	public virtual void Visit (WorldMapNodeController worldMapNode)
	{
	}

}
