/*
 * Moves the player's characters between the user train's carriages and the station's player and
 * station grids. While active, it supplies one ItemDragVisitor for every drag. Activate turns off
 * train interaction, shows carriage item views and registers this object with DragVisitorFactory.
 * PostLoadInitialization rebuilds UI panels and, in non-NPC towns, moves crew and passengers
 * beyond the train's limits onto the player grid. Entrain, untrain and hire checks choose a target
 * carriage or grid cell, and the Move methods release the old cell, occupy the new one and update
 * position, direction and ParentId. Most changes end in SaveData, which refreshes the station's
 * player characters and two UI panels.
 */
using System.Collections.Generic;
using UnityEngine;

public class StationCrewManager : Singleton<StationCrewManager>, IDragVisitorProvider
{
    /// <summary>
    /// Negative ParentId values that mark a character standing on the station grid or the player
    /// grid. Untrain assigns them, and PutPersonToStation reads them to find a character's current
    /// grid.
    /// </summary>
    private const int StationGridId = -12;
    private const int PlayerGridId = -11;

    /// <summary>
    /// Makes a repeated Activate or Deactivate do nothing until the other one has run.
    /// </summary>
    private bool _activated;
    public ItemDragVisitor Visitor = new ItemDragVisitor();

    /// <summary>
    /// The position is ignored; every drag gets this same visitor.
    /// </summary>
    public IDragVisitor GetDragVisitor(Vector3 position)
    {
        return Visitor;
    }

    public void Activate()
    {
        if (_activated)
        {
            return;
        }
        
        Train.userTrain.EnableInteraction(false);
        ShowCharacters();
        foreach (var carriage in Train.userTrain.Carriages)
        {
            carriage.ShowItemViews(true);
        }
        
        // The provider is registered last, after interaction is off and the item views are shown.
        DragVisitorFactory.SetProvider(this);
        _activated = true;
    }

  
    public void PostLoadInitialization()
    {
        UIManager.instance.CharacterPanel.Rebuild();
        UIManager.instance.UpdateEventPanel();
        // check characters accessibility
        WorldMapTown currentTown = Station.Instance.CurrentTown;
        // NPC towns skip the capacity check, so crew and passengers over the limit stay aboard
        // there.
        if (!currentTown.IsNpcTown)
        {
            // check only for towns
            CheckTrainCharactersAccessibility();
        }
    }

    /// <summary>
    /// Collects connected, non-null characters into a crew list and a passenger list, then trims
    /// each list from its end down to the train's maximum. For example, 7 crew with MaxCrewCount 5
    /// gives remain 2, so the last two listed crew move to their nearest free player-grid cells. A
    /// character is dropped from the list even when no free cell exists; it then stays on the
    /// train, and the loop still ends after remain passes. Only characters that actually moved are
    /// reported, in one ShowMoveAlert.
    /// </summary>
    private void CheckTrainCharactersAccessibility()
    {
        List<Character> crewListInTrain = new List<Character>();
        List<Character> passengerListInTrain = new List<Character>();
        
        List<Character> characters = Singleton<CharacterManager>.instance.Entities();
        List<Character> displacedCharacters = new List<Character>();
        
        foreach (Character character in characters)
        {
            if (character == null)
            {
                // may happen in tests
                continue;
            }
            if (!character.IsConnectedToCarriage)
            {
                continue;
            }

            // A character flagged as both crew and passenger counts only as crew, because
            // passenger is checked in the else branch.
            if (character.IsCrewMember)
            {
                crewListInTrain.Add(character);
            }
            else if (character.IsPassenger)
            {
                passengerListInTrain.Add(character);
            }
        }

        // check crews
        if (crewListInTrain.Count > Train.userTrain.MaxCrewCount)
        {
            int remain = crewListInTrain.Count - Train.userTrain.MaxCrewCount;
            for (int i = 0; i < remain; i++)
            {
                Character characterToRemove = crewListInTrain[crewListInTrain.Count - 1]; // from the end
                List<Cell> gridEmptyCells;
                // Empty cells are fetched again on every pass, since the previous move took one of
                // them.
                OwnershipHelper.GridHaveEmptySpace(Station.Instance.PlayerGrid, out gridEmptyCells);
                if (gridEmptyCells != null && gridEmptyCells.Count > 0)
                {
                    Cell cell = OwnershipHelper.FindNearestCell(characterToRemove.Position, gridEmptyCells);
                    // Passes saveAfter as true, so each displaced character triggers its own save.
                    MoveCharacterFromTrainToStation(characterToRemove, cell, true);
                    displacedCharacters.Add(characterToRemove);
                }
                crewListInTrain.Remove(characterToRemove);
            }
        }
        
        // check passengers
        if (passengerListInTrain.Count > Train.userTrain.MaxPassengersCount)
        {
            int remain = passengerListInTrain.Count - Train.userTrain.MaxPassengersCount;
            for (int i = 0; i < remain; i++)
            {
                Character characterToRemove = passengerListInTrain[passengerListInTrain.Count - 1]; // from the end
                List<Cell> gridEmptyCells;
                OwnershipHelper.GridHaveEmptySpace(Station.Instance.PlayerGrid, out gridEmptyCells);
                if (gridEmptyCells != null && gridEmptyCells.Count > 0)
                {
                    Cell cell = OwnershipHelper.FindNearestCell(characterToRemove.Position, gridEmptyCells);
                    MoveCharacterFromTrainToStation(characterToRemove, cell, true);
                    displacedCharacters.Add(characterToRemove);
                }
                passengerListInTrain.Remove(characterToRemove);
            }
        }
        
        if (displacedCharacters.Count > 0)
        {
            UIManager.instance.ShowMoveAlert(displacedCharacters);
        }
    }
    
    public void Deactivate()
    {
        if (!_activated)
        {
            return;
        }
        HideCharacters();
        _activated = false;
    }
    
    protected override void DestroyInstance()
    {
        HideCharacters();
        base.DestroyInstance();
    }

    
    private void ShowCharacters()
    {
    }
    
    private void HideCharacters()
    {
    }

    /// <summary>
    /// When the train reports passenger space, the result of PutPersonToTrain is returned as is,
    /// with no fallback. Only when there is no passenger space does the person go to a station
    /// grid, and an alert is shown.
    /// </summary>
    public bool EntrainPerson(Person person)
    {
        if (Train.userTrain.TrainHaveSpaceForPassenger)
        {
            return PutPersonToTrain(person);
        }

        if (PutPersonToStation(person))
        {
            UIManager.instance.ShowMoveAlert(new List<Character>() { person.character });
            return true;
        }

        Debug.LogError("Could not neither entrain person nor move it to platform.");
        return false;
    }

    public bool UntrainPerson(Person person)
    {
        if (PutPersonToStation(person))
        {
            return true;
        }

        Debug.LogError("Could not untrain person.");
        return false;
    }

    /// <summary>
    /// Walks from the last carriage toward the head through GetHeadCarriage in up to two passes.
    /// The first pass tries only carriages with MaxPassengerSize above zero. Non-crew return after
    /// that first pass. A crew member who found no place gets a second pass over every carriage.
    /// SaveData runs once, on the first carriage that accepts the character.
    /// </summary>
    private bool PutPersonToTrain(Person person)
    {
        Carriage carriage = Train.userTrain.GetCarriage(Train.userTrain.CarriagesCount - 1); // if passenger, aiming for wagon

        bool canFit = false;
        while (carriage != null)
        {
            if (carriage.MaxPassengerSize > 0 && carriage.TryToEnterCharacter(person.character))
            {
                canFit = true;
                SaveData();
                break;
            }

            carriage = Train.userTrain.GetHeadCarriage(carriage);
        }

        // if there is no place for passanger, check for crew in another cell
        if (!person.character.IsCrewMember)
        {
            return canFit;
        }

        if (!canFit)
        {
            carriage = Train.userTrain.GetCarriage(Train.userTrain.CarriagesCount - 1); // if passenger, aiming for wagon

            while (carriage != null)
            {
                if (carriage.TryToEnterCharacter(person.character))
                {
                    canFit = true;
                    SaveData();
                    break;
                }

                carriage = Train.userTrain.GetHeadCarriage(carriage);
            }
        }

        return canFit;
    }
    
    private bool PutPersonToStation(Person person)
    {
        Character character = person.character;
        float distance = 10;
        // Picks a carriage at a random index as an anchor. FindNearestEmptyCell searches around
        // that carriage's position, starting from a distance of 10 passed by ref.
        Carriage carriage = Train.userTrain.Carriages[UnityEngine.Random.Range(0, Train.userTrain.Carriages.Count - 1)];
        // AI-controlled characters go to the station grid, all others to the player grid.
        Grid grid = character.IsAIControlled ? Station.Instance.StationGrid : Station.Instance.PlayerGrid;
        Cell validCell = grid.FindNearestEmptyCell(carriage.Position, ref distance);
        if (validCell != null)
        {
            // warning - sort of duplicate in carriage.LeaveCharacter() are handled by Train.DisembarkingCharacter
            if (character.IsConnectedToCarriage)
            {
                // can be carriage or locomotive
                Train.userTrain.DisembarkingCharacter(character);
            }
            else
            {
                // Off the train, ParentId shows the character's current grid: StationGridId means
                // the station grid, and any other value means the player grid. The old cell there
                // is released before the new cell is occupied.
                Grid gridN = character.ParentId == StationGridId ? Station.Instance.StationGrid : Station.Instance.PlayerGrid;
                
                Cell cellFrom = gridN.GetCellForPos(character.Position);
                cellFrom.Release(character);
            }

            // Here ParentId takes the chosen grid's Id.
            character.ParentId = grid.Id;
            character.Position = validCell.Position;
            validCell.Occupy(character);
           
            SaveData();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Refuses a character the player already owns, and refuses any hire when the train has no crew
    /// space. Otherwise it succeeds if the player grid has a free cell between column 0 and
    /// playerMaxColForCharacters, or if the last carriage has empty space. If neither holds, it
    /// walks up to ten carriages toward the head, skipping nulls and locomotives, and succeeds on
    /// the first with space.
    /// </summary>
    public bool CanHire(Character character)
    {
        if (character.IsOwnedByPlayer)
        {
            return false;
        }
    
        if (!Train.userTrain.TrainHaveSpaceForCrew)
        {
            return false;
        }
    
        bool stationHaveSpace = Station.Instance.PlayerGrid.GetRandomEmtpyCell(default(ECellType), 0, Station.Instance.Context.playerMaxColForCharacters) != null;
        //character within X distance to a carriage with an empty space?
        Carriage carriage = Train.userTrain.GetCarriage(Train.userTrain.CarriagesCount - 1);
    
        List<Cell> emptyCells;
        bool carriageHaveSpace = OwnershipHelper.CarriageHaveEmptySpace(carriage, out emptyCells, true);
        if (carriageHaveSpace || stationHaveSpace)
        {
            return true;
        }
    
        //check if there is more carriages in a train?
        for (int i = 0; i < 10; i++)
        {
            //if we not found valid cell in tail - find in next carriage
            carriage = Train.userTrain.GetHeadCarriage(carriage);
            if (carriage != null && !carriage.IsLocomotive)
            {
                carriageHaveSpace = OwnershipHelper.CarriageHaveEmptySpace(carriage, out emptyCells, true);
                if (carriageHaveSpace || stationHaveSpace)
                {
                    return true;
                }
            }
        }
        Debug.LogError("Can't hire character! Carriages don't have enough free space!");
        return false;
    }

    public bool Untrain(Person person)
    {
        // Returns false without changes when the character or the station is missing.
        if (person.character == null || Station.Instance == null)
        {
            return false;
        }
        if (!person.character.IsConnectedToCarriage)
        {
            return false;
        }
        Train.userTrain.DisembarkingCharacter(person.character);
        List<Cell> emptyCells;
        Cell validStationCell = null;
        if (OwnershipHelper.GridHaveEmptySpace(person.character.IsAIControlled ? Station.Instance.StationGrid : Station.Instance.PlayerGrid, out emptyCells))
        {
            validStationCell = OwnershipHelper.FindNearestCell(person.character.Position, emptyCells);

            person.character.Position = validStationCell.Position;
            // Here ParentId takes the StationGridId or PlayerGridId constant rather than a grid's
            // Id.
            person.character.ParentId = person.character.IsAIControlled ? StationGridId : PlayerGridId;
            validStationCell.Occupy(person.character);
            // new character can be on character's preset - so we should reset preset
            person.character.UpdateAssignation(null);

            SaveData();
            UIManager.instance.CharacterPanel.Rebuild(false);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Releases the train cell, occupies the destination, then sets the position, a flattened
    /// direction and the player grid's Id as ParentId. The assignation is cleared with null.
    /// </summary>
    public void MoveCharacterFromTrainToStation(Character character, Cell destinationCell, bool saveAfter = true)
    {
        Train.userTrain.ReleaseOccupiedCell(character);

        Vector3 fromPosition = character.Position;
        Vector3 fromDirection = character.Direction;
        int fromParentId = character.ParentId;

        // set new cell, parent and direction
        destinationCell.Occupy(character);
        // The direction is measured before Position is overwritten, because afterwards the
        // difference would be zero. Setting y to zero keeps the character facing along the ground.
        Vector3 newDir = destinationCell.Position - character.Position;
        newDir.y = 0;
        
        character.Position = destinationCell.Position;
        character.Direction = newDir.normalized;
        character.ParentId = Station.Instance.PlayerGrid.Id;
        
        // new character can be on character's preset - so we should reset preset
        character.UpdateAssignation(null);

        if (saveAfter)
        {
            SaveData();
        }

        // With the walk debug flag, the destination values are written and, if requested, saved
        // first. Position, direction and parent are then rolled back so SimpleCharacterMover can
        // walk the character from where it stood to the cell it already occupies.
        if (SpecialModifiersDebugFlags.Context.characterWalkOnStation)
        {
            character.Position = fromPosition;
            character.Direction = fromDirection;
            character.ParentId = fromParentId;

            SimpleCharacterMover.MoveTo(character, destinationCell, false);
        }
    }

    public void MoveCharacterInTrain(Character character, Cell destinationCell, bool saveAfter = true)
    {
        Vector3 fromPosition = character.Position;
        Vector3 fromDirection = character.Direction;
        int fromParentId = character.ParentId;

        // The destination carriage is found from the cell's ParentId. The direction is computed
        // from the current position before EnterCharacter runs.
        Carriage toCarriage = CarriageManager.instance.GetById(destinationCell.ParentId);
        Vector3 newDir = (destinationCell.Position - character.Position).normalized;
        toCarriage.EnterCharacter(character, destinationCell);
        character.Direction = newDir;

        if (saveAfter)
        {
            SaveData();
        }

        if (SpecialModifiersDebugFlags.Context.characterWalkOnStation)
        {
            character.ParentId = fromParentId;
            character.Position = fromPosition;
            character.Direction = fromDirection;

            SimpleCharacterMover.MoveTo(character, destinationCell, false);
        }
    }

    public void MoveCharacterInStation(Character character, Cell destinationCell, bool saveAfter = true)
    {
        Vector3 fromPosition = character.Position;
        Vector3 fromDirection = character.Direction;
        int fromParentId = character.ParentId;

        // remove oldocc. cell
        Cell cellFrom = Station.Instance.PlayerGrid.GetCellForPos(character.Position);
        cellFrom.Release(character);

        // set new cell, parent and direction
        destinationCell.Occupy(character);
        Vector3 newDir = (destinationCell.Position - character.Position).normalized;
        character.Position = destinationCell.Position;
        character.Direction = newDir;

        if (saveAfter)
        {
            SaveData();
        }

        if (SpecialModifiersDebugFlags.Context.characterWalkOnStation)
        {
            character.ParentId = fromParentId;
            character.Position = fromPosition;
            character.Direction = fromDirection;

            SimpleCharacterMover.MoveTo(character, destinationCell, false);
        }
    }

    public void MoveCharacterFromStationToTrain(Character character, Cell destinationCell, int carriageGridID, bool saveAfter = true)
    {
        // This overload resolves the carriage from its id through CarriageManager and passes it to
        // the overload below.
        Carriage toCarriage = CarriageManager.instance.GetById(carriageGridID);
        MoveCharacterFromStationToTrain(character, destinationCell, toCarriage, saveAfter);
    }

    public void MoveCharacterFromStationToTrain(Character character, Cell destinationCell, Carriage carriage, bool saveAfter = true)
    {
        Grid grid = Station.Instance.PlayerGrid;
        // Looks up the source cell on the player grid first and the station grid second. If
        // neither has a cell at the character's position, nothing is released and the move still
        // goes ahead.
        Cell cellFrom = grid != null ? grid.GetCellForPos(character.Position) : null;
        if (cellFrom == null)
        {
            grid = Station.Instance.StationGrid;
            cellFrom = grid != null ? grid.GetCellForPos(character.Position) : null;
        }
        
        if (cellFrom != null)
        {
            cellFrom.Release(character);
        }

        // set new cell, parent and direction
        Vector3 newDir = destinationCell.Position - character.Position;
        newDir.y = 0;
        
        Carriage toCarriage = carriage;
        Vector3 fromPosition = character.Position;
        Vector3 fromDirection = character.Direction;
        int fromParentId = character.ParentId;
        
        // The assignation is set to the target carriage before EnterCharacter runs.
        character.UpdateAssignation(toCarriage);
        toCarriage.EnterCharacter(character, destinationCell);

        character.Direction = newDir.normalized;

        if (saveAfter)
        {
            SaveData();
        }

        if (SpecialModifiersDebugFlags.Context.characterWalkOnStation)
        {
            // For the walk, the character is also taken back out of the carriage with
            // LeaveCharacter before its old values are restored. MoveCharacterInTrain, by
            // contrast, leaves the character inside the carriage.
            toCarriage.LeaveCharacter(character);

            character.Position = fromPosition;
            character.Direction = fromDirection;
            character.ParentId = fromParentId;
            
            SimpleCharacterMover.MoveTo(character, destinationCell, false);
        }
    }

    /// <summary>
    /// Refreshes the station's record of player characters, then the event panel and the train info
    /// panel. The move methods above call it when saveAfter is true.
    /// </summary>
    public void SaveData()
    {
        Station.Instance.UpdatePlayerCharacters();
        UIManager.instance.UpdateEventPanel();
        UIManager.instance.PanelTrainInfo.UpdateInfo();
    }
}
