/*
 * Static helpers for carriages changing hands at a station and for finding free cells for
 * characters. The trading methods bundle a carriage with its fitted equipment as one tradeable and
 * move it between the train, owned and market providers of StationCarriageManager. They also send
 * its items to the warehouse grid and save the station state. The other helpers gather
 * CarriageData snapshots and list the characters on a carriage. They also pick free cells, either
 * from a row of cargo cells, by removing cells already held by persons or characters, or by
 * distance to a point.
 */
using System.Collections.Generic;
using UnityEngine;

public class OwnershipHelper {
    public static ITradeable GetTradeableEntity( Carriage carriage ) {
        // Bundles the carriage with its installed turrets, its device and its enabled upgrades so
        // a trade prices them together. Empty slots and disabled upgrades are left out.
        MultiTradeableEntity multi = new MultiTradeableEntity( carriage );

        if ( carriage.TurretSlots != null && carriage.TurretSlots.Length > 0 ) {
            for ( int i = 0; i < carriage.TurretSlots.Length; i++ ) {
                TurretSlot slot = carriage.TurretSlots[i];
                if ( slot != null && slot.Current != null ) {
                    multi.Add( slot.Current );
                }
            }
        }

        if ( carriage.DeviceSlot != null && carriage.DeviceSlot.Current != null ) {
            multi.Add( carriage.DeviceSlot.Current );
        }

        for ( int i = 0; i < carriage.enumeratedUpgrades.Count; i++ ) {
            if ( carriage.enumeratedUpgrades[i].IsEnabled ) {
                multi.Add( carriage.enumeratedUpgrades[i] );
            }
        }
        
        // Only the directly contained carriage's enabled upgrades are added here; its turrets, its
        // device and deeper nesting aren't read.
        if ( carriage.ContainableCarriage != null ) {
            for ( int i = 0; i < carriage.ContainableCarriage.enumeratedUpgrades.Count; i++ ) {
                if ( carriage.ContainableCarriage.enumeratedUpgrades[i].IsEnabled ) {
                    multi.Add( carriage.ContainableCarriage.enumeratedUpgrades[i] );
                }
            }
        }

        return multi;
    }

    public static List<CarriageData> GetCarriagesData( IEnumerable<Carriage> carriages ) {
        List<CarriageData> list = new List<CarriageData>();
        foreach ( Carriage carriage in carriages ) {
            // The user train's locomotive and tender are left out of the list.
            if ( carriage == Train.userTrain.Locomotive || carriage == Train.userTrain.TenderCarriage ) continue;
            list.Add( CollectDataFromCarriage( carriage ) );
        }
        return list;
    }

    public static List<CarriageDataContainer> GetCarriagesContainerData( IEnumerable<Carriage> carriages ) {
        List<CarriageDataContainer> list = new List<CarriageDataContainer>();
        foreach ( Carriage carriage in carriages ) {
            CarriageDataContainer container = new CarriageDataContainer();
            Carriage c = carriage;
            container.carriages.Add( CollectDataFromCarriage( c ) );
            // Follows the nesting chain, so each container lists the outer carriage first and then
            // each contained one in turn.
            while ( c.ContainableCarriage != null ) {
                container.carriages.Add( CollectDataFromCarriage( c.ContainableCarriage ) );
                c = c.ContainableCarriage;
            }
            list.Add( container );
        }
        return list;
    }

    public static CarriageData CollectDataFromCarriage( Carriage carriage ) {
        if ( carriage == null )
            return null;
        return new CarriageData( carriage );
    }

    public static List<Character> GetCharactersFromCarriage( Carriage carriage ) {
        List<Character> result = new List<Character>();
        if ( carriage == null ) {
            return result;
        }
        // Builds a new list from the manager's entries for this carriage's Id; a null carriage
        // gives an empty list.
        List<Character> characters = CharacterManager.instance.Entities( carriage.Id );
        foreach ( Character c in characters ) {
            result.Add( c );
        }
        return result;
    }

    public static Cell GetMidCargoCell( Grid grid, int row = 0) {
        List<Cell> cells = GetCargoCellsInRow( grid, row );
        if(cells.Count > 0) {
            // Picks the middle free cargo cell: 4 cells give index 2, and 5 cells also give index
            // 2.
            return cells[Mathf.FloorToInt( cells.Count / 2f )];
        }
        return null;
    }

    public static Cell GetFirstCargoCellInRow( Grid grid, int row = 0 ) {
        List<Cell> cells = GetCargoCellsInRow( grid,row );
        if ( cells.Count > 0 ) {
            return cells[0];
        }
        return null;
    }

    public static Cell GetLastCargoCellInRow( Grid grid, int row = 0 ) {
        List<Cell> cells = GetCargoCellsInRow( grid, row );
        if ( cells.Count > 0 ) {
            return cells[cells.Count - 1];
        }
        return null;
    }

    /// <summary>
    /// Walks the columns in order and keeps only the requested row, so cells come back in column
    /// order. Only cargo cells not occupied by anyone are taken, and a row outside the grid gives
    /// an empty list.
    /// </summary>
    private static List<Cell> GetCargoCellsInRow( Grid grid, int row ) {
        List<Cell> cells = new List<Cell>();
        for ( int i = 0; i < grid.ColumnCount; i++ ) {
            for ( int j = 0; j < grid.RowCount; j++ ) {
                if ( j != row ) continue;
                Cell cell = grid[i, j];
                if ( cell.IsCargoCell && !cell.IsOccupiedByAny ) {
                    cells.Add( grid[i, j] );
                }
            }
        }
        return cells;
    }

    public static bool CarriageHaveEmptySpace( Carriage carriage, out List<Cell> availableSpawns, bool skipCargoPlace = true ) {
        List<PersonTrainPlace> occupiedPlaces = new List<PersonTrainPlace>();
        // With no loaded person pool data (the test game with no save) no place is taken.
        List<PersonTrainPlace> places = Game.personPool.data != null ? Game.personPool.data.train.Places : new List<PersonTrainPlace>();
        foreach(PersonTrainPlace place in places) {
            // Persons whose spawn carriage UID matches this carriage mark cells as taken.
            if ( place.spawnCarriageUID == carriage.UID ) {
                occupiedPlaces.Add( place );
            }
        }

        availableSpawns = new List<Cell>();

        // Candidates are all enabled cells; cargo cells count only when skipCargoPlace is false.
        for ( int i = 0; i < carriage.Grid.Cells.Length; i++ ) {
            Cell cell = carriage.Grid.Cells[i];
            if ( cell.IsDisabled )
                continue;
            if ( skipCargoPlace && cell.IsCargoCell )
                continue;

            availableSpawns.Add( cell );
        }

        foreach (PersonTrainPlace place in occupiedPlaces) {
            for (int i = 0; i < availableSpawns.Count;i++) {
                // A person takes a cell when both its column and its row match.
                if ( place.cellPosition.col == availableSpawns[i].column && place.cellPosition.row == availableSpawns[i].row ) {
                    availableSpawns.RemoveAt( i );
                }
            }
        }
       
        // availableSpawns stays a list, possibly empty, on both outcomes, unlike
        // GridHaveEmptySpace.
        if(availableSpawns.Count > 0) {
            return true;
        }

        return false;
    }

    public static bool GridHaveEmptySpace( Grid grid, out List<Cell> availableSpawns ) {
        // Only characters not connected to a carriage block cells here. Such a character takes a
        // cell when it stands within 0.01 units of the cell's position.
        List<Character> allCharacters = CharacterManager.instance.Entities();
        List<Character> noCarriageCharacters = new List<Character>();
        foreach ( Character npc in allCharacters ) {
            if ( !npc.IsConnectedToCarriage ) {
                noCarriageCharacters.Add( npc );
            }
        }
        
        availableSpawns = new List<Cell>();

        foreach (Cell cell in grid.Cells) {
            if (cell.AllowForCharacterSpawn()) {
                availableSpawns.Add( cell );
            }
        }

        foreach ( Character npc in noCarriageCharacters ) {
            for ( int i = 0; i < availableSpawns.Count; i++ ) {
                if ( ( npc.Position - availableSpawns[i].Position ).magnitude <= 0.01f ) {
                    availableSpawns.RemoveAt( i );
                }
            }
        }

        if ( availableSpawns.Count > 0 ) {
            return true;
        }
        // On failure the out list is null rather than empty.
        availableSpawns = null;
        return false;
    }

    public static bool CanMoveCharactersToGrid( Grid grid, List<Character> charactersToMove, out List<Cell> availableSpawns ) {

        // An empty move list always fits. availableSpawns is then null, so callers must not read
        // it on this path.
        if ( charactersToMove.Count == 0 ) {
            availableSpawns = null;
            return true;
        }

        if (GridHaveEmptySpace(grid,out availableSpawns)) {
            // Needs at least one free cell per character: 3 characters and 2 free cells return
            // false.
            return charactersToMove.Count <= availableSpawns.Count;
        }

        return false;
    }

    public static Cell FindNearestCell( Vector3 pos, Cell[] cells) {
        if( cells != null && cells.Length > 0) {
            // Finds the nearest cell by straight-line distance. On ties the earlier cell wins
            // because the test is strictly less than. Null or empty input returns null.
            Cell found = cells[0];
            float fDist = Vector3.Distance( pos, cells[0].Position );
            for ( int i = 0; i < cells.Length; i++ ) {
                Cell check = cells[i];
                float dist = Vector3.Distance(pos, check.Position);
                if(dist < fDist) {
                    found = check;
                    fDist = dist;
                }
            }
            return found;
        }
        return null;
    }

    public static Cell FindNearestCell( Vector3 pos, List<Cell> cells ) {
        return FindNearestCell( pos, cells.ToArray() );
    }

    public static bool MoveCarriageToRepairPlatform( Carriage carriage ) {
        bool res = false;
        // A carriage coupled to the train is taken off it and stored as owned. Its items go to the
        // warehouse, it is placed first in the owned list, it is uncoupled, the train offsets are
        // recomputed and the state is saved. If the train provider refuses the removal, nothing
        // changes and the method returns false.
        if ( carriage.IsConnecterToTrain ) {
            var train = Singleton<StationCarriageManager>.instance.TrainProvider;
            var own = Singleton<StationCarriageManager>.instance.OwnershipProvider;
            if ( train.Remove( carriage ) ) {
                List<int> items = Game.itemManager.ItemsInCarriage( carriage );
                Game.itemManager.MoveItemsFromTrain( items, ItemManager.WarehouseGrid );
                own.AddAtPosition( carriage, 0 );
                carriage.IsConnecterToTrain = false;
                train.ResetOffsets();
                Singleton<StationCarriageManager>.instance.SaveData();
                res = true;
            }
            return res;
        }

        // A carriage already off the train counts as on the platform when the player owns it.
        if ( carriage.IsOwnedByPlayer ) {
            return true;
        }
        return false;
    }

    public static bool BuyCarriage( Carriage carriage ) {
        MarketCallbackProvider mcp = Singleton<StationCarriageManager>.instance.MarketProvider;
        OwnershipCallbackProvider own = Singleton<StationCarriageManager>.instance.OwnershipProvider;

        ITradeable trade = OwnershipHelper.GetTradeableEntity( carriage );

        // Market removal is only tried once the player can afford the bundle. If either check
        // fails, nothing changes and the method returns false.
        if ( Game.player.CanBuy( Game.economyManager.TownEconomy, trade, 1 ) && mcp.Remove( carriage ) ) {
            Game.player.Buy( Game.economyManager.TownEconomy, trade, EPayment.CarriageTrade, 1 );

            // remove items, supply and return to warehouse
            List<int> items = Game.itemManager.ItemsInCarriage( carriage );
            Game.itemManager.MoveItemsFromTrain( items, ItemManager.WarehouseGrid );

            // The bought carriage goes to the front of the owned list and is marked as not coupled
            // to the train.
            own.AddAtPosition( carriage, 0 );

            carriage.IsConnecterToTrain = false;

            mcp.ResetOffsets();
            Singleton<StationCarriageManager>.instance.OnBuyCarriage( carriage );

            Singleton<StationCarriageManager>.instance.SaveData();


            DepoHolder.Instance.CheckAchievementCollectAllLocomotives();
            return true;
        }
        return false;
    }

    public static bool SellCarriage( Carriage carriage ) {
        // The carriage is taken from the train when coupled, otherwise from the owned list.
        ICallbackProvider readyCarriages = Singleton<StationCarriageManager>.instance.OwnershipProvider;
        if ( carriage.IsConnecterToTrain ) {
            readyCarriages = Singleton<StationCarriageManager>.instance.TrainProvider;
        }

        MarketCallbackProvider mcp = Singleton<StationCarriageManager>.instance.MarketProvider;

        ITradeable trade = OwnershipHelper.GetTradeableEntity( carriage );

        readyCarriages.Remove( carriage );
        Game.player.Sell( Game.economyManager.TownEconomy, trade, EPayment.CarriageTrade, 1 );

        List<int> items = Game.itemManager.ItemsInCarriage( carriage );
        Game.itemManager.MoveItemsFromTrain( items, ItemManager.WarehouseGrid );

        // The sold carriage goes to the front of the market list, with its items already moved to
        // the warehouse.
        mcp.AddAtPosition( carriage, 0 );

        carriage.IsConnecterToTrain = false;

        readyCarriages.ResetOffsets();

        // The player chest is checked only after the carriage and its items have left the player's
        // side.
        Game.itemManager.MovePlayerChestToNewPlaceIfNeeded();
        Singleton<StationCarriageManager>.instance.OnSellCarriage( carriage );
        Singleton<StationCarriageManager>.instance.SaveData();

        return true;
    }

    public static void BreakRepairing( Carriage carriage ) {
        CarriageRepairService rs = Station.Instance.CurrentTown.CarriageRepairService;
        // Only a carriage registered with the current town's repair service is unregistered; a
        // town with no service, or an unregistered carriage, is left alone.
        if ( rs != null && rs.IsContainEntity( carriage.UID ) ) {
            rs.UnregisterCarriage( carriage.UID, true );
        }
    }
}
