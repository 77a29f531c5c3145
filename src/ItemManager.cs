/*
 * Keeps a registry of every item model by integer id and routes the creation, registration,
 * moving, removal, saving and loading of items through it. Models come from per-type factories fed
 * by database holders or save data. Add registers them, resolves id clashes and keeps the id
 * counter ahead of every stored id. Remove detaches an item from its parent container or grid cell
 * and removes container contents recursively. Grid ids encode location: non-negative ids are
 * carriage UIDs, negative ids are station grids, and ids at or below -1000 count as warehouses.
 * Goods off the train are grouped into EconomyPile containers per grid and goods type, while goods
 * on carriages each occupy a cargo cell.
 */
using UnityEngine;
using System.Collections.Generic;


public class ItemManager
{
	#region class data
	/// <summary>
	/// Serializable snapshot written by GetSaveData and read by Load. It holds goods on carriage or
	/// warehouse grids, BigItems, the player chest record and the id counter.
	/// </summary>
	[System.Serializable]
	public class Data
	{
		public List<EconomyItemSaveData> playerGoods;
		public List<GridItemSaveData> gridItems;
		public ChestItemSaveData playerChest;
		public int lastItemID;

		/// <summary>
		/// Creates an empty chest record so playerChest is never null on a fresh Data; GetSaveData
		/// replaces it with the real chest.
		/// </summary>
		public Data () 
		{
			playerChest = new ChestItemSaveData();
		}
	}
	#endregion

	#region TEST
	/// <summary>
	/// Gates the verbose logging in Add, Remove and Load; with false none of those messages are
	/// written.
	/// </summary>
	private bool							drawDebug = false;
	#endregion

	#region public data
	/// <summary>
	/// Raised by Add once per successful registration, after the item is in the map and the counter
	/// has been advanced.
	/// </summary>
	public OnItemAdd						OnAddItem			{ get; set; }
	/// <summary>
	/// Raised through OnDestroy from Remove, after the item has left the map but before its view
	/// and model are destroyed.
	/// </summary>
	public OnItemRemove						OnRemoveItem		{ get; set; }
	/// <summary>
	/// Raised by MoveItem, MoveItemFromTrain and PutItemToCarriage with the item, its previous grid
	/// id and its new grid id.
	/// </summary>
	public OnItemChangeParent				OnChangeParentItem	{ get; set; }

	/// <summary>
	/// Read from the station on every access, so it follows whichever station is current.
	/// </summary>
	public static int MarketGridId {
		get { return Station.Instance.StationGrid.Id; }
	}
	
	public static Grid MarketGrid {
		get { return Station.Instance.StationGrid; }
	}
	
	/// <summary>
	/// The id comes from the player's current town warehouse, while WarehouseGrid returns the
	/// station's PlayerGrid; GridId(Grid) maps that PlayerGrid back to this same id.
	/// </summary>
	public static int WarehouseGridId {
		get { return Game.player.CurrentTownWarehouseId; }
	}

	public static Grid WarehouseGrid {
		get { return Station.Instance.PlayerGrid; }
	}

	public ItemManager ()
	{}
	#endregion

	#region private data

	/// <summary>
	/// Every registered item, keyed by the id it had when Add stored it.
	/// </summary>
	private readonly Dictionary<int, IItemable> 	_itemMap 				= new Dictionary<int, IItemable>();
	
	/// <summary>
	/// Next id to hand out. Add raises it past any stored id, Load restores it from lastItemID and
	/// GetSaveData writes it back.
	/// </summary>
	private int										_nextId;

	private IItemable 								_defaultSecondaryWeapon = null;

	/// <summary>
	/// Built lazily on the first ItemById request for the reserved id. CreateItem does not register
	/// it, so it never enters _itemMap, survives Reset and is not reported by ItemExists.
	/// </summary>
	private IItemable DefaultSecondaryWeapon {
		get {
			if ( _defaultSecondaryWeapon == null ) {
				ItemSaveData data 		 = new ItemSaveData(ItemDataBase.Instance.defaultSecondaryWeapon);
				data.id 				 = DefaultConstants.DefaultSecondaryWeaponId;

				_defaultSecondaryWeapon  = CreateItem( data );
			}

			return _defaultSecondaryWeapon;
		}
	}
	#endregion

	#region private methods
	/// <summary>
	/// Called only from Remove, to forward the removed item to OnRemoveItem subscribers.
	/// </summary>
	protected void OnDestroy( IItemable entity ) 
	{
		if ( OnRemoveItem != null) {
			OnRemoveItem( entity );
		}
	}
	
	/// <summary>
	/// Post-increment: with _nextId at 7 a read returns 7 and leaves 8. Every read uses up an id,
	/// whether or not an item ends up with it.
	/// </summary>
	private int NextFreeId { get { return _nextId++; } }
	#endregion

	#region public methods
	/// <summary>
	/// Keeps an item's existing id and only assigns a fresh one when the id is InvalidItemId.
	/// Clashes with ids already in use are left to Add.
	/// </summary>
	public void RegisterItem( IItemable item )
	{
		if ( item.Id == DefaultConstants.InvalidItemId ) {
			item.SetId( NextFreeId );
		}

		Add( item );
	}

	/// <summary>
	/// Finds the database holder for the save data's type, writes itemTypeUID into the holder's
	/// context, and lets that type's factory build the model from context and save data. The result
	/// is not registered, so callers must Add it. Returns null when no holder matches or the type
	/// has no case here.
	/// </summary>
	public static IItemable CreateItem( ItemSaveData saveData ) {
		IItemable newItem = null;
		
		switch( saveData.type ) {
		case EItemType.Chest: {
			ChestHolder holder = ItemDataBase.GetItem<ChestHolder, ChestContext>( saveData.itemTypeUID );
			if (holder != null) {
				holder.Context.itemUID = saveData.itemTypeUID;
				newItem = Chest.Factory.Instance.CreateModel( holder.Context, saveData );
			}
			break;
		}
		case EItemType.QuestItem: {
			QuestItemHolder holder = ItemDataBase.GetItem<QuestItemHolder, QuestItemContext>( saveData.itemTypeUID );
			if (holder != null) {
				holder.Context.itemUID = saveData.itemTypeUID;
				newItem = QuestItem.Factory.Instance.CreateModel( holder.Context, saveData );
			}
			break;
		}
		case EItemType.MeleeWeapon:
		case EItemType.RangeWeapon:
		case EItemType.ThrowableItem: {
			WeaponHolder holder = ItemDataBase.GetItem<WeaponHolder, WeaponContext>( saveData.itemTypeUID );
			if (holder != null) {
				holder.Context.itemUID = saveData.itemTypeUID;
				newItem = Weapon.Factory.Instance.CreateModel( holder.Context, saveData );
			}
			break;
		}
		case EItemType.Potion: {
			PotionHolder holder = ItemDataBase.GetItem<PotionHolder, PotionContext>( saveData.itemTypeUID );
			if (holder != null) {
				holder.Context.itemUID = saveData.itemTypeUID;
				newItem = Potion.Factory.Instance.CreateModel( holder.Context, saveData );
			}
			break;
		}
		// Turret and BigTurret both resolve through TurretContextHolder and the Turret factory.
		case EItemType.Turret: {
			TurretContextHolder holder = ItemDataBase.GetItem<TurretContextHolder, TurretContext>( saveData.itemTypeUID );
			if (holder != null) {
				holder.Context.itemUID = saveData.itemTypeUID;
				newItem = Turret.Factory.Instance.CreateModel( holder.Context, saveData );
			}
			break;
		}
		case EItemType.BigTurret: {
			TurretContextHolder holder = ItemDataBase.GetItem<TurretContextHolder, TurretContext>( saveData.itemTypeUID );
			if (holder != null) {
				holder.Context.itemUID = saveData.itemTypeUID;
				newItem = Turret.Factory.Instance.CreateModel( holder.Context, saveData );
			}
			break;
		}
		case EItemType.BigItem: {
			BigItemContextHolder holder = ItemDataBase.GetItem<BigItemContextHolder, BigItemContext>( saveData.itemTypeUID );
			if (holder != null) {
				holder.Context.itemUID = saveData.itemTypeUID;
				newItem = BigItem.Factory.Instance.CreateModel( holder.Context, saveData );
			}
			break;
		}
		case EItemType.Carriage: {
			CarriageHolder holder = ItemDataBase.GetItem<CarriageHolder, CarriageContext>( saveData.itemTypeUID );
			if (holder != null) {
				holder.Context.itemUID = saveData.itemTypeUID;
				newItem = Carriage.Factory.Instance.CreateModel( holder.Context, saveData );
			}
			break;
		}
		// EconomyItem and EconomyItemContainer have no case, so they log and yield null; those
		// types are created through their own factories in Load and the economy methods.
		default:
			Debug.LogError( "Player chest contains unsupported item! Type: " + saveData.type + " typeUID: " + saveData.itemTypeUID );
			break;
		}

		return newItem;
	}

	/// <summary>
	/// Registers an item and returns false when it cannot be stored. Checks run in order: the same
	/// instance already stored, then an id taken by another instance (repaired by renumbering),
	/// then a final key check. On success the counter moves past the id and OnAddItem fires.
	/// </summary>
	private bool Add( IItemable item )
	{
		if (drawDebug) {
			Debug.LogWarning( "Add entity with ref item ID: " + item.Id + " ItemBaseID: " + item.BaseTypeID + " type: " + item.Type + " Name: " + item.Name );
		}

		// The same instance is already stored somewhere in the map. Registering it again would
		// give one model two keys, so it is rejected.
		if ( _itemMap.ContainsValue( item ) ) {
			IItemable existsItem = _itemMap[item.Id];
			Debug.LogError( "The same entity with item value: " + existsItem.Name + " has already exists. ItemBaseID " + existsItem.BaseTypeID + " Name: " + existsItem.Name + " Type: " + existsItem.Type + " ID: " + existsItem.Id );
			return false;
		}

		// The id is held by a different instance. The incoming item is renumbered above the
		// highest key. With keys 3, 8 and 12 and an incoming id of 8, maxId is 12, _nextId is set
		// to 13, the item takes 13 and _nextId ends at 14.
		if ( _itemMap.ContainsKey(item.Id) ) {
			IItemable exsistItem = ItemById( item.Id );
			if ( exsistItem == item ) {
				Debug.LogWarning( "ITEM already added: " + item.Id + " name: " + item.Name );
				return false;
			}

			Debug.LogWarning( "ITEM ID collision: The entity with item ID: " + item.Id + " name: " + item.Name + " has already been added. Actual: " + exsistItem.Name + " " + exsistItem.Type + " Try to fix..." );

			int maxId = -1;
			foreach (KeyValuePair<int, IItemable> pair in _itemMap) {
				if ( pair.Key > maxId)
					maxId = pair.Key;
			}

			// If every stored key is -1 or lower, maxId stays -1, no new id is given and the check
			// below rejects the item.
			if (maxId != -1) {
				_nextId = (maxId + 1);
				item.SetId( NextFreeId );
			} 
		}

		if ( _itemMap.ContainsKey( item.Id ) ) {
			Debug.LogError( "The same entity with item ID: " + item.Id + " has already been added. ItemBaseID " + item.BaseTypeID + " Name: " + item.Name );
			return false;
		}
			
		_itemMap[item.Id] = item;
		// Keeps the counter ahead of loaded or caller-chosen ids. Adding id 40 while _nextId is 10
		// moves it to 41, so NextFreeId cannot hand out 40 again.
		if (_nextId <= item.Id) {
			_nextId = item.Id + 1;
		}
		
		if ( OnAddItem != null) {
			OnAddItem( item );
		}
		
		return true;
	}
	
	/// <summary>
	/// A null item does nothing. A contained item is detached from its parent, and the parent is
	/// removed too when that leaves it empty and it has DestroyIfEmpty set. A top-level item first
	/// removes its own contents (if it is a container) and releases its grid cell (if it is
	/// gridable). Both paths then unregister the item, notify subscribers and destroy its view and
	/// model.
	/// </summary>
	public void Remove( IItemable item )
	{
		if( item == null) 
			return;
		
		if (drawDebug) {
			Debug.LogWarning( "Remove entity with ref item ID: " + item.Id + " ItemBaseID " + item.BaseTypeID + " - " + item.Name );
		}
		
		if( item.IsInContainer ) {
			IContainerItem parent = ItemById( item.ParentId ) as IContainerItem;

			if (parent != null) {
				// The parent must be looked up while it is still registered, since ItemById logs
				// and returns null for unknown ids.
				parent.RemoveItem( item, DefaultConstants.InvalidItemId, false );

				if ( parent.Items.Count == 0 && parent.DestroyIfEmpty) {
					Remove( parent );
				}
			}
		} else {
			IContainerItem containerItem = item as IContainerItem;

			if ( containerItem != null ) {
				// Cleared before the children go. Each child removal takes the contained-item
				// path, and the last one would otherwise remove this container again while it is
				// still being removed.
				containerItem.DestroyIfEmpty = false;
				// Iterates over a copy because each child's Remove takes it out of
				// containerItem.Items.
				List<int> copy = new List<int>( containerItem.Items );
				for (int i = 0; i < copy.Count; i++) {
					int itemID = copy[i];
					// Slots holding InvalidItemId are skipped, since they name no item to remove.
					if ( itemID == DefaultConstants.InvalidItemId ) {
						continue;
					}

					Remove( ItemById( itemID ) );
				}
			}

			IGridableItem gridableItem = item as IGridableItem;
			// InvalidItemId in GridId means the item sits on no grid, so there is no cell to free.
			if ( gridableItem != null && gridableItem.GridId != DefaultConstants.InvalidItemId ) {
				Grid itemGrid = GridById( gridableItem.GridId );
				if ( itemGrid != null ) {
					if (gridableItem.CellPosition == null) {
						Debug.LogError( "Unexpected behavior Cell position can't be null " + gridableItem.Name + "! GridID: " + gridableItem.GridId );
					} else {
						Cell cell = null;
						// PosIsValid guards the indexer. The bounds test below also checks the
						// cell's own column and row before Release. When either fails, a warning
						// is logged and the item is still unregistered.
						if ( itemGrid.PosIsValid( gridableItem.CellPosition ) ) {
							cell = itemGrid[ gridableItem.CellPosition.col, gridableItem.CellPosition.row ];
						}

						if ( cell != null && itemGrid.ColumnCount > cell.column && itemGrid.RowCount > cell.row ) {
							cell.Release( gridableItem );
						} else {
							Debug.LogWarning( "Can't release cell: gridable " + gridableItem.Name + "! GridID: " + gridableItem.GridId + " cell:" + ( cell != null ? cell.column + " " + cell.row : " null" ) );							
						}
					}
				}
			}
		}

		// The map entry goes before OnRemoveItem runs, so handlers already see ItemExists return
		// false for this id.
		_itemMap.Remove( item.Id );
		OnDestroy( item );
		item.DestroyViewController();
		item.Destroy();
	}
	
	/// <summary>
	/// Plain key lookup. Unlike ItemById it never logs, and it returns false for the reserved
	/// default weapon id.
	/// </summary>
	public bool ItemExists( int id )
	{
		return _itemMap.ContainsKey(id);
	}
	
	#endregion
	
	
	#region START MOVE TO ItemsDataHolder
	/// <summary>
	/// The reserved default weapon id is answered before the map is checked. An unknown id logs an
	/// error and returns null, so callers that only probe should use ItemExists.
	/// </summary>
	public IItemable ItemById( int id)
	{
		if( id == DefaultConstants.DefaultSecondaryWeaponId ) {
			return DefaultSecondaryWeapon;
		}
		
		if ( _itemMap.ContainsKey(id) ) {
			return _itemMap[id];
		}

		Debug.LogError("Item #" + id + " doesn't exist!");
		
		return null;
	}
	
	/// <summary>
	/// Linear scan over all items. Items inside containers carry grid ids too, so they are
	/// included, which is why ItemsInCarriage filters them out again.
	/// </summary>
	public List<int> ItemsByGridId( int gridId )	
	{
		List<int> indexes = new List<int>();
		foreach( IItemable item in _itemMap.Values)
		{
			IGridableItem gridableItem = item as IGridableItem;
			if ( gridableItem != null && gridableItem.GridId == gridId ) {
				indexes.Add(item.Id);
			}
		}
		return indexes;
	}

	/// <summary>
	/// Non-negative ids resolve to a carriage grid through CarriageManager. A negative id resolves
	/// to the station grid when it equals that grid's id, and to PlayerGrid for any other negative
	/// id, so -1005 and -2000 both give PlayerGrid. Returns null when the manager, the station or
	/// the carriage is missing.
	/// </summary>
	public static Grid GridById( int gridId )
	{
		Grid grid = null;
		if (gridId >= 0) { // train grid
			if (Singleton<CarriageManager>.instance != null) {
				Carriage car = Singleton<CarriageManager>.instance.GetByUID( gridId );
				
				if (car != null) {
					grid = car.Grid;
				}
			}
		} else {
			if (Station.Instance != null) {
				if (gridId == Station.Instance.StationGrid.Id) {
					grid = Station.Instance.StationGrid;
				} else {
					grid = Station.Instance.PlayerGrid;
				}
			}
		}
		return grid;
	}

	/// <summary>
	/// Sign rule only: 0 and above count as carriage grids, without checking that such a carriage
	/// exists.
	/// </summary>
	public static bool IsCarriageGrid( int gridId )
	{
		return gridId >= 0;
	}

	/// <summary>
	/// True only for a carriage id whose carriage on the user train has a Tender.
	/// </summary>
	public static bool IsTenderGrid( int gridId )
	{
		if ( !IsCarriageGrid(gridId) ) {
			return false;
		}

		Carriage carriage = Train.userTrain.GetCarriageByUID( gridId );
		return ( carriage != null && carriage.Tender != null );
	}

	public static bool IsMarketGrid( int gridId )
	{
		return gridId == MarketGridId;
	}

	/// <summary>
	/// Only the value is checked. A town whose warehouse id is -(townId + 1000), as built in
	/// PlayerGoodsOnTownPlatform, gives -1005 for town 5, which passes.
	/// </summary>
	public static bool IsWarehouseGrid( int gridId )
	{
		return ( gridId <= -1000 );
	}

	/// <summary>
	/// Reverse of GridById, comparing grids by reference: PlayerGrid gives the current town
	/// warehouse id, StationGrid its own id, a carriage grid its carriage UID, and any other grid
	/// InvalidItemId.
	/// </summary>
	public static int GridId( Grid grid )
	{
		if (Station.Instance != null && grid == Station.Instance.PlayerGrid) {
			return Game.player.CurrentTownWarehouseId;
		}
		
		if (Station.Instance != null && grid == Station.Instance.StationGrid) {
			return Station.Instance.StationGrid.Id;
		}

		List<Carriage> carriages = Train.userTrain.Carriages;
		for (int i = 0; i < carriages.Count; i++) {
			if (carriages[i].Grid == grid) {
				return carriages[i].UID;
			}
		}

		return DefaultConstants.InvalidItemId;
	}

	//@Deprecated sometime
	[System.Obsolete("Deprecated method")]
	public void AdjustPosition( int gridId, Vector3 offset )
	{
		// Shifts every gridable item on the given grid by the offset, one item at a time.
		foreach (IItemable item in _itemMap.Values) {
			IGridableItem gridableItem = item as IGridableItem;
			if (gridableItem != null && gridableItem.GridId == gridId) {
				gridableItem.AdjustPosition( offset );
			}
		}
	}

	[System.Obsolete("Deprecated method")]
	public void AdjustRotation( int gridId, Vector3 parentPos, Quaternion rotation )
	{
		foreach (IItemable item in _itemMap.Values) {
			IGridableItem gridableItem = item as IGridableItem;
			if (gridableItem != null && gridableItem.GridId == gridId) {
				gridableItem.AdjustRotation( parentPos, rotation );
			}
		}
	}

	public void UpdateOrientation( int gridId )
	{
	}
	
	/// <summary>
	/// Creates the player chest first when none exists, which can register a chest and use up an id
	/// before the counter is recorded. Only EconomyItems on carriage or warehouse grids and all
	/// BigItems are listed here; the chest is captured separately through ChestItemSaveData.
	/// </summary>
	public Data GetSaveData()
	{
		Data data = new Data();
		data.playerGoods = new List<EconomyItemSaveData>();
		data.gridItems = new List<GridItemSaveData>();

		_createChestIfNeeded();
		data.playerChest = new ChestItemSaveData( Game.player.HeroChest );

		foreach (IItemable item in _itemMap.Values)
		{
			switch ( item.Type ) {
			case EItemType.EconomyItem: 
				EconomyItem player =  item as EconomyItem; 
				if (player != null) {

					if ( IsCarriageGrid( player.GridId ) || IsWarehouseGrid( player.GridId ) ) {
						EconomyItemSaveData saveData = new EconomyItemSaveData( player );
						data.playerGoods.Add(saveData);
					}
				}
				break;
			case EItemType.BigItem: 
				BigItem gridable = item as BigItem; 
				if (gridable != null) {
					data.gridItems.Add( new GridItemSaveData( gridable ) );
				}
				break;
			}
		}

		// Taken last, so any id used while building the snapshot is below the saved value.
		data.lastItemID = _nextId;
		return data;
	}
	
	/// <summary>
	/// Always clears the registry through Reset first; null data then leaves it empty, with the
	/// counter untouched. Rebuild order is goods, then the player chest and its contents, then
	/// BigItems. Saved ids that are already registered are skipped with an error.
	/// </summary>
	public void Load( Data data )
	{
		Reset();
		
		if( data == null) 
			return;
		
		// The counter is restored before any Add, and Add still raises it if a loaded id is
		// higher.
		_nextId = data.lastItemID;
		
		if ( data.playerGoods != null ) {
			for (int i = 0; i < data.playerGoods.Count; i++) {

				EconomyItemSaveData itemData = data.playerGoods[i];
				if (drawDebug) {
					Debug.Log( "Load player itemID: " + itemData.id + " Item type: " + itemData.type + " goods type: " + itemData.goodsType + " gridID: " + itemData.gridId );
				}

				if ( ItemExists(itemData.id) ) {
					Debug.LogError( "Item with ID: " + itemData.id + "is already exists!" );
					continue;
				}

				EconomyItemContext itemContext = SpecialModifiersEconomy.Context.GetEconomyItemContext( itemData.goodsType );
				EconomyItem newItem = EconomyItem.Factory.Instance.CreateModel( itemContext, itemData );
				newItem.ApplyModifiers( itemData );

				// Warehouse goods are regrouped into one pile per grid and goods type. A pile
				// created here reuses the saved parentId as its id.
				if ( IsWarehouseGrid( newItem.GridId ) ) {
					EconomyPile pile = GetEconomyPileForGrid( newItem.GridId, itemData.goodsType );
					if (pile == null) {
						pile = CreateEconomyPileForGrid( itemData.goodsType, newItem.GridId, itemData.parentId );
					} 

					pile.AddItem( newItem );
					pile.UpdateContainer();
				}

				// Registered after joining the pile; carriage goods skip the pile step and are
				// only registered.
				Add( newItem );
			}
		}
		
		// The chest gets its hp, grid and cell back. Only once it registers is the player's chest
		// id set, questItems reset, and each rebuilt content item placed in the chest and
		// registered. Quest items among them are also recorded in questItems.
		if (data.playerChest != null) {
			ChestHolder chestHolder = ItemDataBase.GetItem<ChestHolder, ChestContext>( data.playerChest.itemTypeUID );

			if (chestHolder != null) {
				Chest newChest = Chest.Factory.Instance.CreateModel( chestHolder.Context, data.playerChest );
				newChest.Hp = data.playerChest.hp;
				newChest.GridId = data.playerChest.gridId;
				newChest.CellPosition = data.playerChest.cellPosition;

				if ( Add( newChest ) ) {
					Game.player.chestItemId = newChest.Id;
					Game.player.questItems = new List<int>();

					foreach (ItemSaveData saveData in data.playerChest.itemsData) {
						IItemable item = ItemManager.CreateItem( saveData );
						// Contents whose type or holder CreateItem cannot resolve are dropped.
						if (item == null) {
							continue;
						}
						newChest.AddItem( item );
						if (item.Type == EItemType.QuestItem) {
							Game.player.questItems.Add( item.Id );
						}
						Add( item );
					}
				}
			}
		}
		
		
		if ( data.gridItems != null ) {
			for (int i = 0; i < data.gridItems.Count; i++) {
				GridItemSaveData itemData = data.gridItems[i];
				if (drawDebug) {
					Debug.Log( "Load gridable itemID: " + itemData.id + " Item type: " + itemData.type + " gridID: " + itemData.gridId );
				}

				if ( ItemExists(itemData.id) ) {
					Debug.LogError( "Item with ID: " + itemData.id + "is already exists!" );
					continue;
				}

				// CreateItem picks the factory from the saved type, and anything that does not
				// come back as a BigItem is rejected with an error.
				BigItem gridableItem = ItemManager.CreateItem( itemData ) as BigItem;
				if (gridableItem != null) {
					gridableItem.ApplyModifiers( itemData );
					Add( gridableItem );
				} else {
					Debug.LogError( "Can't create big gridable item with ID: " + itemData.id );
				}
			}
		}
	}
	
	/// <summary>
	/// Collects containers and top-level items first, because Remove changes _itemMap and it cannot
	/// be changed while being enumerated. Contained non-container items are not collected; they go
	/// when their parent's Remove walks its contents. A contained item whose parent is not
	/// registered is reached by neither path and leads to the internal error log below.
	/// </summary>
	public void Reset()
	{
		List<IItemable> itemsToDestroy = new List<IItemable>();
		foreach ( int itemID in _itemMap.Keys) {
			IItemable item = ItemById( itemID ); 
			if ( item is IContainerItem || !item.IsInContainer ) {
				itemsToDestroy.Add( item );
			}
		}

		foreach ( IItemable destroyItem in itemsToDestroy ) {
			Remove( destroyItem );
		}
		
		if ( _itemMap.Count != 0 ) {
			Debug.LogError( "ItemManager: Internal error" );
		}
	}

	/// <summary>
	/// Acts only when the player has no chest id and the database names a chest type. It then
	/// builds and registers a chest under a fresh id and stores that id on the player. A missing
	/// holder is logged.
	/// </summary>
	private void _createChestIfNeeded()
	{
		if (Game.player.chestItemId != DefaultConstants.InvalidItemId) {
			return;
		}
		
		if ( ItemDataBase.Instance.playerChest.itemID != DefaultConstants.InvalidItemId  ) {
			ChestHolder chestHolder = ItemDataBase.GetItem<ChestHolder, ChestContext>( ItemDataBase.Instance.playerChest.itemID );
			if (chestHolder != null) {
				ItemSaveData data = new ItemSaveData();
				data.id = NextFreeId;
				Chest chest  = Chest.Factory.Instance.CreateModel( chestHolder.Context, data );
				Add( chest );
				Game.player.chestItemId = chest.Id;
			} else {
				Debug.LogError("Can't load item with UID: " + ItemDataBase.Instance.playerChest.itemID);
			}
		}
	}
	#endregion
	
	#region public methods (economy items)
	/// <summary>
	/// Makes each goods pile on the market grid match the town economy's quantity for that goods
	/// index, treating the index as an EEconomyGoodsType. With 5 in the economy and 2 in the pile,
	/// 3 new items are made; with 7 in the pile, the last 2 are removed; with 0, the whole pile and
	/// its contents are removed. Nothing happens when the town has no economy.
	/// </summary>
	public void UpdateTownEconomyPiles( bool createViews = false )
	{
		Economy economy = Game.economyManager.TownEconomy;
		if (economy == null) {
			return;
		}
		
		for ( int index = 0; index < Economy.GoodsKindQuantity; index++ ) {
			EconomyGoods goodsTown = economy[ index ];

			EEconomyGoodsType goodsType = (EEconomyGoodsType)index;
			int gridId = MarketGridId;

			if ( goodsTown.Quantity <= 0 ) {
				EconomyPile pile = GetEconomyPileForGrid( gridId, goodsType );
				if (pile != null) {
					Remove( pile );
				}
			} else {  //GoodsQuantity

				EconomyPile pile = GetEconomyPileForGrid( gridId, goodsType );

				if (pile == null) {
					// A new pile takes its id from the counter, since CreateEconomyPileForGrid
					// returns null without one.
					pile = CreateEconomyPileForGrid( goodsType, gridId, NextFreeId );
				}

				int pileID = pile.Id;
				int pileQuantity = pile.Items.Count;

				if ( pileQuantity < goodsTown.Quantity ) { //Add goods to pile
					EconomyItemContext itemContext = SpecialModifiersEconomy.Context.GetEconomyItemContext( goodsType );
					for (int i = 0; i < goodsTown.Quantity - pileQuantity; i++) {

						ItemSaveData data = new ItemSaveData();
						data.id = NextFreeId;
						EconomyItem item = EconomyItem.Factory.Instance.CreateModel( itemContext, data );
						item.GridId = gridId;
						pile.AddItem( item );
						Add( item );
					}
				} else { //Delete other goods from pile
					// Removes from the tail. Each Remove detaches the item from the pile and
					// shrinks Items, which ends the loop. The target here is at least 1, so the
					// pile is never emptied in this branch.
					while ( pile.Items.Count > goodsTown.Quantity ) {
						IItemable itemToDestroy = ItemById( pile.Items[pile.Items.Count - 1] );
						Remove( itemToDestroy );
					}
				} 

				// Views are built only while the pile is still registered.
				if ( createViews && ItemExists( pileID ) ) {
					EconomyPile.Factory.Instance.CreateVCFromModel( pile );
				}
            } 
		} //for..
	}

	/// <summary>
	/// Destroys views of top-level items in every carriage. At a station, market piles are removed
	/// outright, warehouse piles only lose their views, and the chest view and the views of items
	/// on grid -12 and on the current warehouse grid are destroyed.
	/// </summary>
	public void DestroyItemViews()
	{
		//train items
		if (Train.userTrain != null) {
			for (int i = 0; i < Train.userTrain.CarriagesCount; i++) {
				Carriage carriage = Train.userTrain.Carriages[i];
				List<int> carriageObjects = ItemsInCarriage( carriage );
				for (int j = 0; j < carriageObjects.Count; j++) {
					ItemById( carriageObjects[j] ).DestroyViewController();
				}
			}
		}

		if (Game.IsStation) {
			for (int i = 0; i < Economy.GoodsKindQuantity; i++) {
				EEconomyGoodsType goodsType = ( EEconomyGoodsType )i;

				EconomyPile pileTown = GetEconomyPileForGrid( MarketGridId, goodsType );
				if (pileTown != null) {
					Remove( pileTown );
				}

				EconomyPile pile = GetEconomyPileForGrid( WarehouseGridId, goodsType );
				if (pile != null) {
					pile.DestroyViewController();
				}
			}

			//chest item and quest/big item destroy
			Game.player.HeroChest.DestroyViewController();
			List<int> townObjects = Game.itemManager.ItemsByGridId( -12 );
			for (int j = 0; j < townObjects.Count; j++) {
				IItemable item = ItemById( townObjects[j] );
				if (item != null) {
					item.DestroyViewController();
				}
			}

			List<int> warehouseObjects = Game.itemManager.ItemsByGridId( Game.player.CurrentTownWarehouseId );
			foreach (int itemId in warehouseObjects) {
				IItemable item = ItemById( itemId );
				if ( item != null ) {
					item.DestroyViewController();
				}
			}
		}
	}

	/// <summary>
	/// Linear scan that returns the first pile matching both goods type and grid, or null. Piles
	/// are recognised by Type, and one that fails the cast is logged and skipped.
	/// </summary>
	public EconomyPile GetEconomyPileForGrid( int gridId, EEconomyGoodsType goodsType ) 
	{
		foreach (IItemable item in _itemMap.Values) {
			if (item.Type == EItemType.EconomyItemContainer) {
				EconomyPile pile = item as EconomyPile;
				if ( pile == null) {
					Debug.Log( "must not be called" );
					continue;
				}

				if ( pile.goodsType == goodsType && pile.GridId == gridId ) {
					return pile;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns null unless a creation id is given, so callers pass NextFreeId or a saved id. The
	/// pile is registered through Add, which may still renumber it on a clash.
	/// </summary>
	public EconomyPile CreateEconomyPileForGrid( EEconomyGoodsType goodsType, int gridId, int creationId = DefaultConstants.InvalidItemId )
	{
		if (creationId == DefaultConstants.InvalidItemId) {
			return null;
		}
		
		ItemSaveData data = new ItemSaveData();
		data.id = creationId;
		
		EconomyPileContext context = new EconomyPileContext( goodsType );
		EconomyPile model = EconomyPile.Factory.Instance.CreateModel( context, data );
		model.GridId = gridId;
		
		Add( model );
		
		return model;
	}
	#endregion
	
	#region public methods
	/// <summary>
	/// Each id must resolve: ItemById returns null for an unknown id and the view call follows
	/// without a check.
	/// </summary>
	public void DismissViewsForItems( List<int> itemIds )
	{	
		foreach (int id in itemIds) {
			IItemable item = ItemById( id );
			item.DestroyViewController();
		}
	}
	
	/// <summary>
	/// Sorts the caller's list in place, so views are created in ascending id order. Economy items
	/// inside a pile are skipped because the pile's view stands for them. Types other than the
	/// three listed get no view.
	/// </summary>
	public void SpawnViewsForItems( List<int> itemIds, Transform parentTransform = null )
	{
		itemIds.Sort();

		for( int i = 0; i < itemIds.Count; i++ ) {
			IItemable item = ItemById( itemIds[i] );
			switch( item.Type ) {
			case EItemType.EconomyItem:
				if( !item.IsInContainer ) {
					EconomyItem.Factory.Instance.CreateVCFromModel( item as EconomyItem, parentTransform );
				}
				break;
			case EItemType.EconomyItemContainer:
				EconomyPile.Factory.Instance.CreateVCFromModel( item as EconomyPile );
				break;
			case EItemType.BigItem:
				BigItem.Factory.Instance.CreateVCFromModel( item as BigItem, parentTransform );
				break;
			}
		}
	}
	
	private void SpawnViewsInGrid( int gridId, Transform parentTransform = null )
	{
		List<int> items = ItemsByGridId( gridId );
		SpawnViewsForItems( items, parentTransform );
	}
	
	/// <summary>
	/// Warehouse piles and items first, then the market grid, then the hero chest.
	/// </summary>
	public void SpawnViewsForTownPlatforms()
	{
		SpawnViewsInGrid( WarehouseGridId );
		SpawnViewsInGrid( MarketGridId );
		Chest.Factory.Instance.CreateVCFromModel( Game.player.HeroChest );
	}

	/// <summary>
	/// Creates one economy item per unit and decrements the ref quantity for each, so the caller
	/// sees what did not fit. On a carriage grid each item needs a free cargo cell: quantity 10
	/// with 4 free cells returns 4 ids and leaves 6. Any other grid accepts everything, and its
	/// items join that grid's pile with an empty cell position.
	/// </summary>
	public IEnumerable<int> AddEconomyItemsToGrid( EEconomyGoodsType type, ref int quantity, int gridId, bool createViews = true )
	{
		List<int> ids = new List<int>();
		if ( IsCarriageGrid( gridId ) ) {
			Carriage carriage = Train.userTrain.GetCarriageByUID( gridId );
			// A missing carriage or one with no free cargo volume places nothing and leaves
			// quantity unchanged.
			if ( carriage == null || carriage.FreeCargoVolume == 0 ) {
				return ids;
			}
		}

		while( quantity > 0 ) {
			Cell newEmptyCell = null;
			if ( IsCarriageGrid( gridId ) ) {
				Grid grid = GridById( gridId );
				if (grid == null) {
					return ids;
				}

				newEmptyCell = grid.GetFirstEmtpyCell( ECellType.Cargo );
				if ( newEmptyCell == null ) {
					break;
				}
			}

			EconomyItemContext contextEconomyItem = SpecialModifiersEconomy.Context.GetEconomyItemContext( type );
			ItemSaveData saveData = new ItemSaveData();
			// The id is taken from the counter before the model is built, so the model is created
			// with it.
			saveData.id = NextFreeId;
			EconomyItem newEconomyItem = EconomyItem.Factory.Instance.CreateModel( contextEconomyItem, saveData );
			if ( newEmptyCell != null ) {
				newEconomyItem.CellPosition = new CellPositionContext( newEmptyCell );
				newEmptyCell.Occupy( newEconomyItem );
			} else {
				newEconomyItem.CellPosition = new CellPositionContext();
			}

			newEconomyItem.GridId = gridId;

			ids.Add( newEconomyItem.Id );

			// Registered before joining a pile. On a non-carriage grid the pile view is rebuilt
			// after each added item when createViews is set.
			Add( newEconomyItem );

			if ( !IsCarriageGrid( gridId ) ) {
				EconomyPile pile = GetEconomyPileForGrid( gridId, type );
				if (pile == null) {
					pile = CreateEconomyPileForGrid( type, gridId, NextFreeId );
				}
				pile.AddItem( newEconomyItem );
				if ( createViews ) {
					EconomyPile.Factory.Instance.CreateVCFromModel( pile );
				}
			} else if (createViews) {
				EconomyItem.Factory.Instance.CreateVCFromModel( newEconomyItem );
			}
				
			quantity--;
		}
		return ids;
	}

	/// <summary>
	/// Walks carriages in train order and skips locomotives. Each visited carriage's mass is
	/// invalidated, since new goods change it. Stops as soon as quantity reaches zero.
	/// </summary>
	public IEnumerable<int> AddEconomyItemsToTrain( EEconomyGoodsType type, ref int quantity, bool createViews = true )
	{
		List<int> ids = new List<int>();
		foreach ( Carriage carriage in Train.userTrain.Carriages ) {
			if (carriage.IsLocomotive)
				continue;
			IEnumerable<int> carriageIds = AddEconomyItemsToGrid( type, ref quantity, carriage.UID, createViews);
			carriage.InvalidateMass();
			ids.AddRange( carriageIds );
			if( quantity == 0 )
				break;
		}

		return ids;
	}

	/// <summary>
	/// Fills the train, then the warehouse, or the other way round. InvalidItemId as the
	/// warehouse id skips the warehouse step.
	/// </summary>
	public List<int> AddEconomyItems( EEconomyGoodsType type, int quantity, int warehouseGridId, bool toTrainFirst = true, bool createViews = true )
	{
		List<int> ids = new List<int>();

		if( toTrainFirst ) {
			ids.AddRange( AddEconomyItemsToTrain( type, ref quantity, createViews ) );
			// The warehouse only gets what the train could not hold.
			if ( quantity > 0 && warehouseGridId != DefaultConstants.InvalidItemId) {
				ids.AddRange( AddEconomyItemsToGrid( type, ref quantity, warehouseGridId, createViews ) );
			}
		} else {
			// A non-carriage warehouse grid takes the whole quantity, so the train step only runs
			// when the warehouse is skipped or the given id is a carriage grid.
			if (warehouseGridId != DefaultConstants.InvalidItemId) {
				ids.AddRange( AddEconomyItemsToGrid( type, ref quantity, warehouseGridId, createViews ) );
			}

			if( quantity > 0 ) {
				ids.AddRange( AddEconomyItemsToTrain( type, ref quantity, createViews ) );
			}
		}

		return ids;
	}

	/// <summary>
	/// A townId of -1 means the current node. A negative quantity means all. Quantity 4 with 6
	/// goods on the platform removes 4; quantity -1 or 10 removes all 6. Items go in the order
	/// PlayerGoodsOnTownPlatform listed them, and the count actually removed is returned.
	/// </summary>
	public int RemoveEconomyItemsFromTownPlatform( EEconomyGoodsType goodsType, int quantity = -1, int townId = -1 )
	{
		if (townId == -1) {
			townId = Game.player.CurrentNodeId;
		}

		Dictionary<EEconomyGoodsType, List<int>> fromPlatform = Game.itemManager.PlayerGoodsOnTownPlatform( townId );
		if ( !fromPlatform.ContainsKey( goodsType ) ) {
			return 0;
		}

		List<int> fromPlatformIds = fromPlatform[goodsType];
		if (quantity < 0 || quantity > fromPlatformIds.Count) {
			quantity = fromPlatformIds.Count;
		}

		if (quantity <= 0) {
			return 0;
		}

		int removedCount = 0;
		// The loop stops on equality, which is reached because max is positive at this point.
		for (int i = 0, max = Mathf.Min(fromPlatformIds.Count, quantity); i != max; i++) {
			int itemId = fromPlatformIds[i];
			IItemable item = Game.itemManager.ItemById( itemId );
			if (item == null) {
				continue;
			}

			Game.itemManager.Remove(item);
			removedCount++;
		}

		return removedCount;
	}

	/// <summary>
	/// Train goods are listed first and platform goods appended, so with 3 in the train, 4 on the
	/// platform and quantity 5, all 3 train items and 2 platform items are removed. fromTrainOnly
	/// leaves platform goods out entirely.
	/// </summary>
	public int RemoveEconomyItems( EEconomyGoodsType goodsType, int quantity = -1, bool fromTrainOnly = false, int townId = -1 )
	{
		if (townId == -1) {
			townId = Game.player.CurrentNodeId;
		}
		
		// For a town other than the current node this holds no train goods, only that town's
		// platform goods.
		Dictionary<EEconomyGoodsType, List<int>> fromTown = Game.itemManager.PlayerGoodsInTown( townId );
		if ( !fromTown.ContainsKey( goodsType ) ) {
			return 0;
		}

		List<int> fromTownIds = fromTown[goodsType];
		List<int> fromTrainIds = new List<int>();
		List<int> fromPlatformIds = new List<int>();
		foreach ( int itemId in fromTownIds ) {
			EconomyItem item = Game.itemManager.ItemById( itemId ) as EconomyItem;
			if ( item == null ) {
				continue;
			}

			if ( IsCarriageGrid( item.GridId ) ) {
				fromTrainIds.Add( itemId );
			} else if ( !fromTrainOnly ) {
				fromPlatformIds.Add( itemId );
			}
		}

		fromTrainIds.AddRange(fromPlatformIds);

		if (quantity < 0 || quantity > fromTrainIds.Count) {
			quantity = fromTrainIds.Count;
		}

		if (quantity <= 0) {
			return 0;
		}

		int removedCount = 0;
		for (int i = 0, max = Mathf.Min(fromTrainIds.Count, quantity); i != max; i++) {
			int itemId = fromTrainIds[i];
			IItemable item = Game.itemManager.ItemById( itemId );
			if (item == null) {
				continue;
			}
			
			Game.itemManager.Remove(item);
			removedCount++;
		}

		return removedCount;
	}

	public void MovePlayerChestToNewPlaceIfNeeded()
	{
		//not necessary
	}

	/// <summary>
	/// Needs the hero chest and shows a dialog instead when it is missing. BigItems go to the first
	/// carriage with a free cargo cell, otherwise to the first free warehouse cell. Quest items,
	/// weapons and potions go into the chest. An unknown type or missing holder returns an empty
	/// list.
	/// </summary>
	public List<int> AddQuestItem( int itemTypeUID, int quantity = 1, bool createView = true )
	{
		List<int> ids = new List<int>();

		ItemStorageData itemData = ItemDataBase.GetItem( itemTypeUID );
		if ( itemData == null ) {
			Debug.LogError( "[ItemDataBase] Could not find item type " + itemTypeUID );
			return ids;
		}

		if ( Game.player.HeroChest == null ) {
			UIManager.instance.InfoDialog.Show( "Attention".Localize(), null, "Could not get {itemName} because there is no Walter's Chest".Localize().Replace( "{itemName}", itemData.name.Localize( ELCategory.Items ).SetColor( UIHelper.ClrHighlight ) ), "Continue".Localize() );
			return ids;
		}

		switch( itemData.itemType ) {
		case EItemType.BigItem:
			BigItemContextHolder bigItemHolder = ItemDataBase.GetItem<BigItemContextHolder, BigItemContext>( itemTypeUID );
			if ( bigItemHolder != null ) {
				while( quantity > 0 ) {
					ItemSaveData data = new ItemSaveData();
					data.id = NextFreeId;
					BigItem bigItem = BigItem.Factory.Instance.CreateModel( bigItemHolder.Context, data );
					ids.Add( bigItem.Id );
					Add( bigItem );

					bool putted = false;
					foreach (Carriage carriage in Train.userTrain.Carriages) {
						if ( PutItemToCarriage( carriage, bigItem ) ) {
							putted = true;
							break;
						}
					}

					if ( !putted ) {
						Cell freeCell = WarehouseGrid.GetFirstEmtpyCell( ECellType.Cargo );
						if ( freeCell != null ) {
							MoveItem( bigItem, WarehouseGrid, freeCell );
						} else {
							Debug.LogWarning( "Can't place big item on platform - no free space, removing it");
							// With no room anywhere, the new item is dropped from the result,
							// removed, and the remaining quantity is not attempted.
							ids.Remove( bigItem.Id );
							Remove( bigItem );
							break;
						}
					}

					if ( createView ) {
						BigItem.Factory.Instance.CreateVCFromModel( bigItem );
					}

					quantity--;
				}

				return ids;
			}
			break;
		case EItemType.QuestItem:
			QuestItemHolder questItemHolder = ItemDataBase.GetItem<QuestItemHolder, QuestItemContext>( itemTypeUID );
			if ( questItemHolder != null ) {
				while( quantity > 0 ) {
					ItemSaveData data = new ItemSaveData();
					data.id = NextFreeId;
					QuestItem questItem = QuestItem.Factory.Instance.CreateModel( questItemHolder.Context, data);
					ids.Add( questItem.Id );
					Add( questItem );
					Game.player.HeroChest.AddItem( questItem );

					quantity--;
				}
				
				return ids;
			}
			break;
		case EItemType.MeleeWeapon:
		case EItemType.RangeWeapon:
		case EItemType.ThrowableItem:
			WeaponHolder weaponHolder = ItemDataBase.GetItem<WeaponHolder, WeaponContext>( itemTypeUID );
			if ( weaponHolder != null ) {
				while( quantity > 0 ) {
					ItemSaveData data = new ItemSaveData();
					data.id = NextFreeId;
					Weapon weapon = Weapon.Factory.Instance.CreateModel( weaponHolder.Context, data);
					ids.Add( weapon.Id );
					Add( weapon );
					Game.player.HeroChest.AddItem( weapon );
					
					quantity--;
				}
				
				return ids;
			}
			break;
		case EItemType.Potion:
			PotionHolder potionHolder = ItemDataBase.GetItem<PotionHolder, PotionContext>( itemTypeUID );
			if ( potionHolder != null ) {
				while( quantity > 0 ) {
					ItemSaveData data = new ItemSaveData();
					data.id = NextFreeId;
					Potion potion = Potion.Factory.Instance.CreateModel( potionHolder.Context, data);
					ids.Add( potion.Id );
					Add( potion );
					Game.player.HeroChest.AddItem( potion );
					
					quantity--;
				}
				
				return ids;
			}
			break;
		}

		return ids;
	}

	/// <summary>
	/// Gathers candidate ids and gives up with 0 when their total count falls short and
	/// failIfNotEnoughQuantity is set. Stackable items larger than the remainder are popped instead
	/// of removed. Asking for 5 from counts 3 and a stackable 4 removes the first and pops 2 from
	/// the second, returning 5. Asking for 5 with only 3 available and the flag off removes 3 and
	/// returns 3.
	/// </summary>
	public int RemoveQuestItem( int itemTypeUid, int quantity = 1, bool failIfNotEnoughQuantity = true, bool inTrainOnly = false, int inTown = -1 )
	{
		List<int> itemIds = AvailableQuestItems( itemTypeUid, quantity, inTrainOnly, inTown );

		if ( ItemCount( itemIds ) < quantity && failIfNotEnoughQuantity ) {
			return 0;
		}

		int removedCount = quantity;

		foreach (int itemId in itemIds) {
			if (quantity == 0) {
				break;
			}

			IItemable item = ItemById( itemId );
			if ( item == null ) {
				continue;
			}

			if ( item.IsStackable && item.Count > quantity ) {
				item.Pop( quantity );
				quantity = 0;
			} else {
				quantity -= item.Count;
				Remove( item );
				if ( Game.player.questItems != null ) {
					Game.player.questItems.Remove( itemId );
				}
			}
		}

		return removedCount - quantity;
	}

	/// <summary>
	/// Sums Count over the ids. An unknown id adds nothing, after ItemById logs it.
	/// </summary>
	public int ItemCount( ICollection<int> itemIds )
	{
		int quantity = 0;
		foreach (int itemId in itemIds) {
			IItemable item = ItemById( itemId );
			if ( item != null ) {
				quantity += item.Count;
			}
		}

		return quantity;
	}

	/// <summary>
	/// Checks the chest's contents first, stopping once the summed count reaches quantity. It then
	/// looks at BigItems on carriage grids, and, unless inTrainOnly is set, on warehouse grids. A
	/// town id limits those warehouse items to that town's warehouse.
	/// </summary>
	public List<int> AvailableQuestItems( int itemTypeUID, int quantity, bool inTrainOnly = false, int inTown = -1 )
	{
		List<int> ids = new List<int>();

		foreach ( int itemId in Game.player.HeroChest.Items ) {
			IItemable item = ItemById( itemId );
			if ( item.BaseTypeID == itemTypeUID ) {
				ids.Add( item.Id );
				if ( ItemCount(ids) >= quantity ) {
					break;
				}
			}
		}

		if (ids.Count >= quantity) {
			return ids;
		}

		foreach (IItemable item in _itemMap.Values) {
			if ( item.BaseTypeID == itemTypeUID ) { 
				BigItem bigItem = item as BigItem;
				if ( bigItem == null ) {
					continue;
				}

				bool available = IsCarriageGrid( bigItem.GridId );
				if ( !available && !inTrainOnly && IsWarehouseGrid( bigItem.GridId ) ) {
					if ( inTown == -1 ) {
						available = true;
					} else {
						available = ( bigItem.GridId == Player.TownWarehouseId( inTown ) );
					}
				}
				if ( available ) {
					ids.Add( item.Id );
					if (ItemCount(ids) >= quantity) {
						break;
					}
				}
			}
		}
		return ids;
	}

	/// <summary>
	/// Top-level items on the carriage's grid only, since contained items share the grid id. A null
	/// carriage gives an empty list.
	/// </summary>
	public List<int> ItemsInCarriage( Carriage carriage ) 
	{
		List<int> result = new List<int>();
		if (carriage != null) {
			List<int> ids = ItemsByGridId( carriage.UID );
			foreach (int itemId in ids) {
				IItemable item = ItemById( itemId );
				if (item != null) {
					if ( item.IsInContainer ) {
						continue;
					}
					result.Add(itemId);
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Expects a non-null carriage, since its UID is read directly. Matches economy items of the
	/// given goods type.
	/// </summary>
	public List<int> ItemsInCarriage( Carriage carriage, EEconomyGoodsType type )
	{
		List<int> result = new List<int>();
		List<int> ids = ItemsByGridId( carriage.UID );
		foreach (int itemId in ids) {
			EconomyItem item = ItemById( itemId ) as EconomyItem;
			if ( item != null && item.goodsType == type ) {
				result.Add( itemId );
			}
		}
		return result;
	}

	/// <summary>
	/// Gridable items on any carriage grid of the user train, contained ones included. The list is
	/// empty when there is no train.
	/// </summary>
	public List<int> ItemsInTrain()
	{
		List<int> trainItems = new List<int>();
		HashSet<int> trainGridIDs = new HashSet<int>();
		if (Train.userTrain != null) {
			foreach ( Carriage carriage in Train.userTrain.Carriages ) {
				trainGridIDs.Add( carriage.UID );
			}
		}

		foreach (IItemable it in _itemMap.Values) {
			IGridableItem item = it as IGridableItem;
			if ( item != null && trainGridIDs.Contains( item.GridId ) ) {
				trainItems.Add( it.Id );
			}
		}

		return trainItems;
	}

	/// <summary>
	/// Entry i is the train's item count for goods type i, one entry per goods kind.
	/// </summary>
	public List<int> GetGoodsQuantityInTrain()
	{
		List<int> quantities = new List<int>();
		for (int i = 0, max = Economy.GoodsKindQuantity; i < max; i++) {
			List<int> goodsList = ItemsInTrain( (EEconomyGoodsType)i );
			if ( goodsList == null ) {
				quantities.Add( 0 );
			} else {
				quantities.Add( goodsList.Count );
			}
		}

		return quantities;
	}

	/// <summary>
	/// Sorted by ascending boughtPrice, so MoveEconomyItemsFromTrain takes the cheapest goods
	/// first.
	/// </summary>
	public List<int> ItemsInTrain( EEconomyGoodsType type )
	{
		List<int> trainItems = new List<int>();
		HashSet<int> trainGridIDs = new HashSet<int>();
		if (Train.userTrain != null) {
			foreach ( Carriage carriage in Train.userTrain.Carriages ) {
				trainGridIDs.Add( carriage.UID );
			}
		}

		foreach (IItemable it in _itemMap.Values) {
			IGridableItem item = it as IGridableItem;
			if ( item != null && trainGridIDs.Contains( item.GridId ) ) {
				EconomyItem economyItem = item as EconomyItem;
				if ( economyItem != null && economyItem.goodsType == type ) {
					trainItems.Add( it.Id );
				}
			}
		}

		trainItems.Sort( CompareByBoughtPrice );

		return trainItems;
	}

    /// <summary>
    /// Orders by boughtPrice. Unresolved ids and the same item compare as equal.
    /// </summary>
    private int CompareByBoughtPrice(int id1, int id2)
    {
        EconomyItem item1 = this.ItemById(id1) as EconomyItem;
        EconomyItem item2 = this.ItemById(id2) as EconomyItem;
        if ( (item1 == null) || (item2 == null) || (item1 == item2) )
        {
            return 0;
        }
        return (item1.boughtPrice < item2.boughtPrice) ? -1 : ((item1.boughtPrice > item2.boughtPrice) ? 1 : 0);
    }
	#endregion

	#region public methods (gridable items)
	/// <summary>
	/// Sums Mass of every gridable item on the grid, contained items included.
	/// </summary>
	public float MassForGrid( int gridId )
	{
		float result = 0;
		
		foreach (IItemable item in _itemMap.Values) {
			IGridableItem gridableItem = item as IGridableItem;
			if ( gridableItem != null && gridableItem.GridId == gridId ) {
				result += gridableItem.Mass;
			}
		}
		return result;
	}

	/// <summary>
	/// Releases the old cell when a position is set, updates the old carriage's mass, assigns the
	/// new grid id, cell, position and direction, occupies the new cell, updates the new carriage's
	/// mass and raises OnChangeParentItem. The old grid is found by id and the new id is derived
	/// from the grid object.
	/// </summary>
	public void MoveItem( IGridableItem item, Grid newGrid, Cell newCell )
	{
		int prevGridId = item.GridId;

		Grid oldGrid = GridById( prevGridId );
		// InvalidItemId doubles as the marker for an unset row and column.
		if ( item.CellPosition != null && item.CellPosition.col != DefaultConstants.InvalidItemId && item.CellPosition.row != DefaultConstants.InvalidItemId) {
			Cell cell = oldGrid[item.CellPosition.col, item.CellPosition.row];
			cell.Release( item );
		}

		if ( IsCarriageGrid( prevGridId ) ) {
			Carriage carriage = Train.userTrain.GetCarriageByUID( prevGridId );
			if ( carriage != null ) {
				carriage.InvalidateMass();
			}
		}

		item.GridId = GridId( newGrid );
		item.CellPosition = new CellPositionContext( newCell );
		item.SetPosition( newCell.Position );
		item.SetDirection( newCell.Direction );
		newCell.Occupy( item );
		
		if ( IsCarriageGrid( item.GridId ) ) {
			Carriage carriage = Train.userTrain.GetCarriageByUID( item.GridId );
			if ( carriage != null ) {
				carriage.InvalidateMass();
			}
		}

		if (OnChangeParentItem != null) {
			OnChangeParentItem( item, prevGridId, item.GridId );
		}
	}
	
	/// <summary>
	/// Needs the item to sit in a valid cell on its current grid. Economy items join the target
	/// grid's pile and lose their own view to the pile view. BigItems take the first empty cargo
	/// cell. invalidateCarriageMass lets callers skip the mass update.
	/// </summary>
	public void MoveItemFromTrain( IGridableItem item, Grid newGrid, bool invalidateCarriageMass = true )
	{
		int prevGridId = item.GridId;
		Grid prevGrid = GridById( prevGridId );

		Cell prevCell = prevGrid[ item.CellPosition.col, item.CellPosition.row ];
		prevCell.Release( item );

		if ( invalidateCarriageMass && IsCarriageGrid( prevGridId ) ) {
			Carriage carriage = Train.userTrain.GetCarriageByUID( prevGridId );
			if ( carriage != null ) {
				carriage.InvalidateMass();
			}
		}

		int newGridId = GridId( newGrid );

		switch ( item.Type ) {
		case EItemType.EconomyItem:
			EconomyItem economyItem = item as EconomyItem;
			if ( economyItem != null ) {
				EconomyPile pile = GetEconomyPileForGrid( newGridId, economyItem.goodsType );
				if (pile == null) {
					pile = CreateEconomyPileForGrid( economyItem.goodsType, newGridId, NextFreeId );
				}
				pile.AddItem( item );
				item.DestroyViewController();
				item.GridId = newGridId;
				EconomyPile.Factory.Instance.CreateVCFromModel( pile );
			}
			break;
		case EItemType.BigItem:
			Cell freeCell = newGrid.GetFirstEmtpyCell( ECellType.Cargo );

			item.GridId = newGridId;
			item.CellPosition = new CellPositionContext( freeCell );
			freeCell.Occupy( item );
			item.SetPosition( freeCell.Position );
			item.SetDirection( freeCell.Direction );
			
			item.DestroyViewController();
			BigItem.Factory.Instance.CreateVCFromModel( item as BigItem );
			break;
		default:
			Debug.LogError( "Unexpected behavior on move item " + item.Name + " from train" );
			break;
		}

		if (OnChangeParentItem != null) {
			OnChangeParentItem( item, prevGridId, newGridId );
		}
	}

	/// <summary>
	/// Moves the cheapest goods first, up to quantity. A negative quantity never reaches zero, so
	/// every matching item moves.
	/// </summary>
	public List<int> MoveEconomyItemsFromTrain( EEconomyGoodsType goodsType, int quantity, Grid newGrid )
	{
		List<int> itemIds = new List<int>();
	
		List<int> goodsItems = ItemsInTrain( goodsType );

		foreach ( int itemId in goodsItems ) {
			if ( quantity == 0) {
				break;
			}

			IItemable item = ItemById( itemId );
			MoveItemFromTrain( item as EconomyItem, newGrid );
			itemIds.Add( itemId );

			quantity--;
		}

		return itemIds;
	}

	/// <summary>
	/// Skips the player's chest and all turrets; ids that are not gridable are ignored.
	/// </summary>
	public void MoveItemsFromTrain( List<int>itemIds, Grid newGrid )
	{
		foreach ( int itemId in itemIds ) {
			if (itemId == Game.player.chestItemId) {
				continue;
			}

			IGridableItem item = ItemById( itemId ) as IGridableItem;
			if (item != null) {
				if ( item.Type == EItemType.Turret || item.Type == EItemType.BigTurret ) {
					continue;
				}

				MoveItemFromTrain( item, newGrid );
			}
		}
	}

	/// <summary>
	/// Returns an empty list when the source grid has no pile of that goods type.
	/// </summary>
	public List<int> MoveEconomyItemsFromPlatform( EEconomyGoodsType goodsType, int quantity, Grid srcGrid, Grid dstGrid, Cell cell )
	{
		List<int> itemIds = new List<int>();

		int gridId = GridId( srcGrid );
		EconomyPile pile = GetEconomyPileForGrid( gridId, goodsType );

		if (pile == null) {
			return itemIds;
		}

		List<int> movedIds = MovePile( pile, quantity, dstGrid, cell );
		itemIds.AddRange( movedIds );
		return itemIds;
	}

	/// <summary>
	/// Coal headed for a carriage with a tender is burned in while the train's tender is below its
	/// maximum. Its mass is added, clamped to the maximum, and the item is removed, which still
	/// counts as success. Anything else takes the last empty cargo cell, leaving its container
	/// first. Returns false when no cell is free. Carriage mass is left for the caller to update.
	/// </summary>
	private bool PutItemToCarriage( Carriage carriage, IGridableItem item )
	{
		Train train = Train.userTrain;
		Grid grid = carriage.Grid;
		int carriageUid = carriage.UID;

		if (item.Type == EItemType.EconomyItem)
		{
			Tender tender = carriage.Tender;
			EconomyItem economyItem = item as EconomyItem;
			bool isCoalInTender = (tender != null && economyItem != null) && 
				((economyItem.goodsType == EEconomyGoodsType.Coal) && (train.Tender.CoalMass < train.Tender.CoalMaxMass));
			if (isCoalInTender)
			{
				tender.CoalMass = Mathf.Clamp(tender.CoalMass + economyItem.Mass, 0, tender.CoalMaxMass);
				this.Remove(item);
				return true;
			}
		}
		
		Cell newEmptyCell = grid.GetLastEmtpyCell( ECellType.Cargo );
		if ( newEmptyCell == null ) {
			return false;
		}

		if ( item.IsInContainer ) {
			IContainerItem container = ItemById( item.ParentId ) as IContainerItem;
			if ( container != null ) {
				container.RemoveItem( item, DefaultConstants.InvalidItemId, false );
			}
		}

		int prevGridId = item.GridId;

		item.GridId = carriageUid;
		item.CellPosition = new CellPositionContext( newEmptyCell );
		newEmptyCell.Occupy( item );
		item.SetPosition( newEmptyCell.Position );
		item.SetDirection( newEmptyCell.Direction );

		if (OnChangeParentItem != null) {
			OnChangeParentItem( item, prevGridId, carriageUid );
		}

		return true;
	}

	/// <summary>
	/// Clamps quantity to the pile size. For a carriage target, carriages are filled in train order
	/// from the first, whichever carriage grid was passed. For any other grid, the items merge into
	/// that grid's pile, and cell places a pile only when one is newly created. The source pile is
	/// removed once empty, otherwise refreshed.
	/// </summary>
	public List<int> MovePile( EconomyPile pile, int quantity, Grid newGrid, Cell cell )
	{
		List<int> ids = new List<int>();
		if (quantity <= 0) {
			return ids;
		}

		int newGridId = GridId( newGrid );

		if ( quantity > pile.Items.Count ) {
			quantity = pile.Items.Count;
		}
	
		if ( IsCarriageGrid( newGridId ) ) {
			List<int> carriageUids = new List<int>();
			foreach( Carriage carriage in Train.userTrain.Carriages ) {
				carriageUids.Add( carriage.UID );
			}

			foreach (int carriageUid in carriageUids) {
				int putted = 0;

				Carriage car = Train.userTrain.GetCarriageByUID( carriageUid );
				for (int i = 0; i < quantity; i++) {
					// Always the first item, because each successful put takes that item out of
					// the pile.
					int itemId = pile.Items[0];
					
					IGridableItem item = ItemById(itemId) as IGridableItem;

					// False means no cargo cell is left in this carriage, so filling moves on to
					// the next one.
					bool carriageFull = PutItemToCarriage( car, item );
					if ( !carriageFull ) {
						break;
					}

					// Coal burned into the tender is no longer registered and is reported as
					// InvalidItemId.
					ids.Add( ItemExists( itemId ) ? itemId : DefaultConstants.InvalidItemId );
					
					putted++;
				}
				
				// One mass update and view refresh per carriage, after all its items are placed.
				car.InvalidateMass();
				car.ShowItemViews( true );
				
				quantity -= putted;
				if( quantity == 0) {
					break;
				}
			}
		} else {
			EconomyPile newPile = GetEconomyPileForGrid( newGridId, pile.goodsType );
			if (newPile == null) {
				 newPile = CreateEconomyPileForGrid( pile.goodsType, newGridId, NextFreeId );
				if ( cell != null ) {
					newPile.CellPosition = new CellPositionContext( cell );
					newPile.Position = cell.Position;
				}
			}

			ids.AddRange( newPile.AddContainer( pile, quantity ) );
			EconomyPile.Factory.Instance.CreateVCFromModel( newPile );
		}

		if(pile.Items.Count == 0) {
			Remove( pile );
		} else {
			pile.UpdateContainer();
		}
		
		return ids;
	}
	#endregion STOP MOVE TO ItemsDataHolder 

	/// <summary>
	/// Clears the map without calling Remove, so no events fire and no views, cells or containers
	/// are touched.
	/// </summary>
	public void Destroy()
	{
		_itemMap.Clear();
	}

	/// <summary>
	/// Maps each carriage of the user train to every item id on its grid, contained items included;
	/// empty when there is no train.
	/// </summary>
	public Dictionary<Carriage, List<int>> CargoInTrainDict
	{
		get {
			Dictionary<Carriage, List<int>> res = new Dictionary<Carriage, List<int>>();

			Train train = Train.userTrain;
			if (train == null) {
				return res;
			}

			for (int i = 0, max = train.CarriagesCount; i < max; i++) {
				Carriage c = train.Carriages[i];
				List<int> ids = this.ItemsByGridId( c.UID );
				res.Add( c, ids );
			}

			return res;
		}
	}

	/// <summary>
	/// Counts only economy items and BigItems among the train's cargo.
	/// </summary>
	public int CargoInTrainQuantity
	{
		get {
			int quantity = 0;

			Dictionary<Carriage, List<int>> cargoInTrainDict = CargoInTrainDict;
			foreach (KeyValuePair<Carriage, List<int>> car in cargoInTrainDict) {
				foreach (int id in car.Value) {
					IItemable item = ItemById( id );
					if ( item.Type == EItemType.EconomyItem || item.Type == EItemType.BigItem ) {
						quantity += 1;
					}
				}
			}

			return quantity;
		}
	}

	/// <summary>
	/// Groups the train's economy items and BigItems by BaseTypeID.
	/// </summary>
	public Dictionary<int, List<int>> CargoInTrain()
	{
		Dictionary<Carriage, List<int>> cargoInTrainDict = CargoInTrainDict;
		Dictionary<int, List<int>> cargoInTrain = new Dictionary<int, List<int>>();

		foreach (KeyValuePair<Carriage, List<int>> car in cargoInTrainDict) {
			foreach (int id in car.Value) {
				IItemable item = ItemById( id );
				if ( item.Type == EItemType.EconomyItem || item.Type == EItemType.BigItem ) {
					if ( !cargoInTrain.ContainsKey(item.BaseTypeID) ) {
						cargoInTrain.Add(item.BaseTypeID, new List<int>() );
					}
					
					cargoInTrain[item.BaseTypeID].Add( item.Id );
				}
			}
		}

		return cargoInTrain;
	}

	/// <summary>
	/// Groups the train's economy items by goods type; other items are skipped.
	/// </summary>
	public Dictionary<EEconomyGoodsType, List<int>> GoodsInTrain()
	{
		Dictionary<Carriage, List<int>> cargoInTrainDict = CargoInTrainDict;
		Dictionary<EEconomyGoodsType, List<int>> goodsInTrain = new Dictionary<EEconomyGoodsType, List<int>>();
		
		foreach (KeyValuePair<Carriage, List<int>> car in cargoInTrainDict) {
			foreach (int id in car.Value) {
				IItemable item = ItemById( id );
				EconomyItem economyItem = item as EconomyItem;
				if( economyItem == null) {
					continue;
				}
				
				EEconomyGoodsType type = economyItem.goodsType;
				if ( goodsInTrain.ContainsKey( type ) ) {
					goodsInTrain[ type ].Add( item.Id );
				} else {
					goodsInTrain.Add( type, new List<int>(){ item.Id } );
				}
			}
		}
		
		return goodsInTrain;
	}

	/// <summary>
	/// Town 5 maps to platform grid -1005. Only economy items are included, and those inside piles
	/// count since they carry the pile's grid id.
	/// </summary>
	public Dictionary<EEconomyGoodsType, List<int>> PlayerGoodsOnTownPlatform( int townId ) {
		Dictionary<EEconomyGoodsType, List<int>> fromPlatform = new Dictionary<EEconomyGoodsType, List<int>>();

		int platformGridId = -(townId + 1000);
		foreach (IItemable item in _itemMap.Values) {
			if (item.Type != EItemType.EconomyItem)
				continue;

			EconomyItem economyItem = item as EconomyItem;
			if (economyItem == null || economyItem.GridId != platformGridId)
				continue;

			if ( fromPlatform.ContainsKey( economyItem.goodsType ) ) {
				fromPlatform[ economyItem.goodsType ].Add( economyItem.Id );
			} else {
				fromPlatform.Add( economyItem.goodsType, new List<int>(){ economyItem.Id } );
			}
		}

		return fromPlatform;
	}

	/// <summary>
	/// The train lists are returned as built, and platform ids are appended onto them. With townId
	/// -1 the platform lookup uses grid -999.
	/// </summary>
	public Dictionary<EEconomyGoodsType, List<int>> PlayerGoodsInTown( int townId, bool inTrainOnly = false ) {
		Dictionary<EEconomyGoodsType, List<int>> fromTrain = GoodsInTrain();

		if ( inTrainOnly ) {
			return fromTrain;
		}

		if ( townId != -1 && Game.player.CurrentNodeId != townId ) { //for current town goods can be in train only!
			fromTrain.Clear();
		} 

		Dictionary<EEconomyGoodsType, List<int>> fromPlatform = PlayerGoodsOnTownPlatform( townId );
		foreach (KeyValuePair<EEconomyGoodsType, List<int>> itemTown in fromPlatform) {
			if ( fromTrain.ContainsKey( itemTown.Key ) ) {
				fromTrain[itemTown.Key].AddRange( itemTown.Value );
			} else {
				fromTrain.Add( itemTown.Key, itemTown.Value );
			}
		}

		return fromTrain;
	}

	/// <summary>
	/// Economy items and BigItems on warehouse grids; a town id limits them to that town's
	/// warehouse.
	/// </summary>
	public List<int> PlayerCargoOnPlatform( int townId = -1 )
	{
		List<int> result = new List<int>();
		foreach (IItemable item in _itemMap.Values) {

			IGridableItem gridableItem = item as IGridableItem;
			if ( gridableItem != null ) {

				if ( !IsWarehouseGrid( gridableItem.GridId ) ) {
					continue;
				}
				
				if ( !(item is EconomyItem) && !(item is BigItem) ) { 
					continue;
				}

				if (townId != -1 && gridableItem.GridId != Player.TownWarehouseId( townId )) {
					continue;
				}

				result.Add(item.Id);
			}
		}
		
		return result;
	}

	/// <summary>
	/// Same selection as PlayerCargoOnPlatform, grouped by BaseTypeID.
	/// </summary>
	public Dictionary<int, List<int>> PlayerCargoTypesOnPlatform( int townId = -1 )
	{
		Dictionary<int, List<int>> result = new Dictionary<int, List<int>>();
		foreach (IItemable item in _itemMap.Values) {
			
			IGridableItem gridableItem = item as IGridableItem;
			if ( gridableItem != null ) {
				
				if ( !IsWarehouseGrid( gridableItem.GridId ) ) {
					continue;
				}
				
				if ( !(item is EconomyItem) && !(item is BigItem) ) { 
					continue;
				}
				
				if (townId != -1 && gridableItem.GridId != Player.TownWarehouseId( townId )) {
					continue;
				}
				
				if ( !result.ContainsKey( item.BaseTypeID ) ) {
					result.Add( item.BaseTypeID, new List<int>() );
				}

				result[ item.BaseTypeID ].Add( item.Id );
			}
		}
		
		return result;
	}
}
