/*
 * Moves the player train's characters onto the station grid for a depot visit and later returns
 * them. StartSession records, for each character, its cell position in its carriage grid and the
 * carriage's index and UID, then places the character on the nearest free station cell.
 * CompleteSession uses those records to find the carriage again and a cell in it. It moves back
 * only characters the train has room for and lists the rest in an alert unless silenced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DepotSession
{
    private readonly List<SessionData> _characters;

    public DepotSession()
    {
        _characters = new List<SessionData>();
    }

    public void StartSession()
    {
        List<Carriage> carriages = Train.userTrain.Carriages;
        for (int i = 0; i < carriages.Count; i++)
        {
            Carriage carriage = carriages[i];
            if (carriage != null)
            {
                List<Character> characters = OwnershipHelper.GetCharactersFromCarriage(carriage);
                if (characters.Count > 0)
                {
                    List<Cell> freeCells;

                    // Only the free-cell list from this call is used; its boolean result is not
                    // checked.
                    OwnershipHelper.CanMoveCharactersToGrid(Station.Instance.PlayerGrid, characters, out freeCells);

                    foreach (var character in characters)
                    {
                        // The record is stored before any move and even when no free cell is
                        // found, so CompleteSession handles every character seen here.
                        SessionData session = new SessionData();
                        session.character = character;
                        session.cellContext = new CellPositionContext(session.character, carriage.Grid);
                        session.carriageIndex = Train.userTrain.Carriages.IndexOf(carriage);
                        session.carriageSpawnUID = carriage.UID;

                        _characters.Add(session);

                        Cell nearestFreeCell = OwnershipHelper.FindNearestCell(character.Position, freeCells);
                        if (nearestFreeCell != null)
                        {
                            StationCrewManager.instance.MoveCharacterFromTrainToStation(character, nearestFreeCell);
                            // Taken cells leave the list, so the next character of this carriage
                            // gets a different one.
                            freeCells.Remove(nearestFreeCell);

                            Game.personPool.UpdateLocation(character, Station.Instance);
                        }
                    }
                }
            }
        }
        Station.Instance.UpdatePlayerCharacters();
    }

    public void CompleteSession(bool silenceMode)
    {
        List<Character> charactersWithOutPlace = new List<Character>();

        List<Carriage> carriages = Train.userTrain.Carriages;
        // Ordered by character UID, so lower UIDs are placed first and have first claim on free
        // cells and on the train's crew and passenger space.
        _characters.Sort((lhs, rhs) => lhs.character.UID < rhs.character.UID ? -1 : 1);

        for (int i = 0; i < _characters.Count; i++)
        {
            SessionData data = _characters[i];

            Carriage contextCarriage = null;
            // The carriage is found by UID first; the stored index is only a fallback when no
            // carriage with that UID remains and the index is still in range.
            for (int j = 0; j < carriages.Count; j++)
            {
                if (carriages[j].UID == data.carriageSpawnUID)
                {
                    contextCarriage = carriages[j];
                    break;
                }
            }

            if (contextCarriage == null && carriages.Count > data.carriageIndex)
            {
                contextCarriage = carriages[data.carriageIndex];
            }

            if (contextCarriage != null)
            {
                Cell freeCell = null;
                // The original cell is reused only if it lies inside the carriage's current grid
                // and allows spawning; otherwise a random free cell of that carriage is picked.
                if (contextCarriage.Grid.ColumnCount > data.cellContext.col &&
                    contextCarriage.Grid.RowCount > data.cellContext.row)
                {
                    Cell targetCell = contextCarriage.Grid[data.cellContext.col, data.cellContext.row];
                    if (targetCell.AllowForCharacterSpawn())
                    {
                        freeCell = targetCell;
                    }
                }

                if (freeCell == null)
                {
                    List<Cell> freeCells;
                    bool haveFreeCells = OwnershipHelper.CarriageHaveEmptySpace(contextCarriage, out freeCells, true);
                    if (haveFreeCells)
                    {
                        freeCell = freeCells[UnityEngine.Random.Range(0, freeCells.Count)];
                    }
                }

                if (freeCell != null)
                {
                    Character curCharacter = _characters[i].character;
                    // A character goes back only if the train has space of its kind, crew or
                    // passenger; everyone else, including those with no carriage or no cell, is
                    // collected for the alert.
                    if ((curCharacter.IsCrewMember && Train.userTrain.TrainHaveSpaceForCrew) || 
                        (curCharacter.IsPassenger && Train.userTrain.TrainHaveSpaceForPassenger))
                    {
                        StationCrewManager.instance.MoveCharacterFromStationToTrain(curCharacter, freeCell, contextCarriage);
                        curCharacter.Direction = MathHelper.YawToDirection(data.cellContext.angle);

                        Game.personPool.UpdateLocation(curCharacter, Station.Instance);
                    }
                    else
                    {
                        charactersWithOutPlace.Add(curCharacter);
                    }
                }
                else
                {
                    charactersWithOutPlace.Add(_characters[i].character);
                }
            }
            else
            {
                charactersWithOutPlace.Add(_characters[i].character);
            }
        }

        // silenceMode suppresses only the alert; station characters and shaders are refreshed
        // either way.
        if (charactersWithOutPlace.Count > 0 && silenceMode == false)
        {
            UIManager.instance.ShowMoveAlert(charactersWithOutPlace);
        }

        Station.Instance.UpdatePlayerCharacters();

        BaseHoverVisitor.RestoreShaders();
    }

    /// <summary>
    /// Per-character record written by StartSession and read by CompleteSession.
    /// </summary>
    private class SessionData
    {
        public Character character;

        public CellPositionContext cellContext;

        public int carriageIndex;

        public int carriageSpawnUID;
    }
}
