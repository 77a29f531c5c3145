/*
 * Models one grid cell of a carriage: its type flags, row and column, attack sectors and world
 * pose, plus which character, fire, item and fix point hold it. Occupancy is kept as ids where -1
 * means empty; Occupy and Release pairs set and clear them, and the character and fire pairs raise
 * OnStateChanged. The owner moves and turns the cell through AdjustPosition and AdjustDirection,
 * which carry any gridded item along. The sector methods test positions against the attack sectors
 * after rotating them into the cell's Direction. CellContext holds the serialized values a Cell is
 * built from.
 */
using System;
using UnityEngine;

public class Cell : ITargeted, ICoursable, IDirectionProvider, IPositionProvider
{
	private const float WorldForwardToTrainForwardAngle = 90.0f;

	[NonSerialized]
	public bool isCargoCellUnlocked = true;

	/// <summary>
	/// Id of the character holding the cell; -1 means free, as for the fire, fix point and item ids
	/// below.
	/// </summary>
	private int _characterId = -1;

	private int _fireId = -1;

	private int _fixPointId = -1;

	private int _itemId = -1;

	/// <summary>
	/// Bit flags; each Is... property tests one or more bits, so a cell can carry several roles at
	/// once.
	/// </summary>
	public ECellType cellType;

	public readonly int column;

	public readonly int row;

	public readonly AttackSector[] attackSectors;

	private readonly float _actionAngle;

	/// <summary>
	/// Copies the layout values from the context; Position and Direction stay zero vectors until
	/// the owner assigns them.
	/// </summary>
	public Cell(CellContext context, int parentId)
	{
		ParentId = parentId;
		cellType = context.cellType;
		column = context.column;
		row = context.row;
		attackSectors = context.attackSectors;
		Altitude = context.altitudeOffset;
		_actionAngle = context.actionAngle;
	}

	public int ParentId { get; private set; }

	public System.Action OnStateChanged { get; set; }

	public float ActionAngle
	{
		get { return _actionAngle; }
	}

	public int CharacterId
	{
		get { return _characterId; }
	}

	public int FixPointId
	{
		get { return _fixPointId; }
	}

	public int FireId
	{
		get { return _fireId; }
	}

	public int ItemId
	{
		get { return _itemId; }
	}

	public bool IsAllySpawnPoint
	{
		get { return (cellType & ECellType.AllySpawnPoint) != 0; }
	}

	public bool IsEnemySpawnPoint
	{
		get { return (cellType & ECellType.EnemySpawnPoint) != 0; }
	}

	public bool IsWindowPoint
	{
		get { return (cellType & ECellType.WindowPoint) != 0; }
	}

	public bool IsDoorPoint
	{
		get { return (cellType & ECellType.DoorPoint) != 0; }
	}

	public bool IsLinkCell
	{
		get { return (cellType & (ECellType.CarriageLinkTail | ECellType.CarriageLinkHead)) != 0; }
	}

	public bool IsFireBoxCell
	{
		get { return (cellType & ECellType.FireBoxPoint) != 0; }
	}

	public bool IsTenderCell
	{
		get { return (cellType & ECellType.TenderPoint) != 0; }
	}

	public bool IsDeviceCell
	{
		get { return (cellType & ECellType.DevicePoint) != 0; }
	}

	public bool IsDisabled
	{
		get
		{
			return ((cellType & ECellType.Disabled) != 0);
		}
	}

	/// <summary>
	/// The Cargo flag alone is not enough: a cell whose isCargoCellUnlocked is false is not
	/// reported as cargo.
	/// </summary>
	public bool IsCargoCell
	{
		get { return (cellType & ECellType.Cargo) != 0 && isCargoCellUnlocked; }
	}

	public bool IsTurretCell
	{
		get { return (cellType & ECellType.Turret) != 0; }
	}

	public float CorrectionAngle
	{
		get { return 0f; }
	}

	/// <summary>
	/// Turns Vector3.left by the action angle about the up axis, inside the frame that faces
	/// Direction. Example: angle 0 and Direction (0,0,1) give the identity frame, so the result is
	/// (-1,0,0).
	/// </summary>
	public Vector3 ActionDirection
	{
		get
		{
			var rot = Quaternion.AngleAxis(_actionAngle, Vector3.up);
			var trainRot = Quaternion.LookRotation(Direction);
			var rot2 = trainRot*rot;
			var direction = rot2*Vector3.left;
			return direction;
		}
	}

	#region ITargetable implementation

	public Vector3 Position { get; set; }

	#endregion

	#region IDirectionProvider implementation

	public Vector3 Direction { get; set; }

	#endregion

	/// <summary>
	/// Shifts the cell and the gridded item occupying it by the same offset, so the item stays on
	/// its cell.
	/// </summary>
	public void AdjustPosition(Vector3 offset)
	{
		Position += offset;
		
		if (_itemId != -1 && Game.Instance != null && Game.itemManager != null)
		{
			var item = Game.itemManager.ItemById(_itemId) as IGridableItem;
			if (item != null)
			{
				item.AdjustPosition(offset);
			}
		}
	}

	/// <summary>
	/// Rotates the cell's position about parentPos and turns its Direction, then rotates the
	/// occupying item about the same pivot so both stay aligned.
	/// </summary>
	public void AdjustDirection(Vector3 parentPos, Quaternion rotation)
	{
		Vector3 offset = Position - parentPos;
		Position = rotation * offset + parentPos;
		Direction = rotation * Direction;

		if (_itemId != -1 && Game.Instance != null && Game.itemManager != null)
		{
			var item = Game.itemManager.ItemById(_itemId) as IGridableItem;
			if (item != null)
			{
				item.AdjustRotation(parentPos, rotation);
			}
		}
	}

	#region IPositionOffsetProvider implementation

	public float Altitude { get; private set; }

	#endregion

	/// <summary>
	/// A cell already held by this same character still lets it stay. In a station, BarrierRight
	/// always blocks, while BarrierLeft and CarriageLinkHead block only when ParentId is negative.
	/// </summary>
	public bool CharacterCanStay(Character character)
	{
		// Disabled blocks the cell whatever other flags it has (a turret adds it to the cells it covers).
		if ((cellType & ECellType.Disabled) != 0 ||
			_fireId != -1 ||
		    _itemId != -1 ||
		    (_characterId != -1 && _characterId != character.Id) ||
		    (Game.IsStation && (
		    ((cellType & ECellType.BarrierRight) != 0) ||
		    ((cellType & ECellType.BarrierLeft) != 0 && ParentId < 0) ||
		    ((cellType & ECellType.CarriageLinkHead) != 0 && ParentId < 0))))
		{
			return false;
		}
		return true;
	}

	public bool IsValid()
	{
		return true;
	}

	/// <summary>
	/// Returns the index of the first sector containing pos, so where sectors overlap the lower
	/// index wins; -1 means no sector or none hit.
	/// </summary>
	public int GetSectorForPos(Vector3 pos)
	{
		if (attackSectors == null)
		{
			return -1;
		}
		Vector3 carriageCenter = Position;
		Vector3 v = pos - carriageCenter;
		Vector3 dir = Direction;
		// Treats Direction as (cos, sin) in the XZ plane and rotates the sector edges by it;
		// Direction (1,0,0) leaves them unchanged, and (0,0,1) turns an edge (1,0,0) into (0,0,1).
		float m11 = dir.x;
		float m13 = -dir.z;
		for (int i = 0; i < attackSectors.Length; i++)
		{
			Vector3 left = attackSectors[i].left;
			Vector3 right = attackSectors[i].right;
			float x = left.x * m11 + left.z * m13;
			float z = -left.x * m13 + left.z * m11;
			left.x = x;
			left.z = z;
			x = right.x * m11 + right.z * m13;
			z = -right.x * m13 + right.z * m11;
			right.x = x;
			right.z = z;
			// Pos is inside when it lies on the same side of the left edge as the right edge, and
			// on the same side of the right edge as the left edge; edges themselves count as
			// inside (>= 0).
			if (((left.z * v.x - left.x * v.z) * (left.z * right.x - left.x * right.z) >= 0) && ((right.z * v.x - right.x * v.z) * (right.z * left.x - right.x * left.z) >= 0))
			{
				return i;
			}
		}
		return -1;
	}

	public bool IsInSector(Vector3 pos, bool checkWindow = false)
	{
		int sectorIndex = GetSectorForPos(pos);
		if (sectorIndex == -1)
		{
			return false;
		}
		if (checkWindow && attackSectors[sectorIndex].isWindow)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Same rotation as GetSectorForPos, but a looser test that returns the sector object itself,
	/// or null.
	/// </summary>
	public AttackSector AttackSectorForPos(Vector3 pos)
	{
		if (attackSectors == null)
		{
			return null;
		}
		Vector3 carriageCenter = Position;
		Vector3 v = pos - carriageCenter;
		Vector3 dir = Direction;
		float m11 = dir.x;
		float m13 = -dir.z;
		for (int i = 0; i < attackSectors.Length; i++)
		{
			Vector3 left = attackSectors[i].left;
			Vector3 right = attackSectors[i].right;
			float x = left.x * m11 + left.z * m13;
			float z = -left.x * m13 + left.z * m11;
			left.x = x;
			left.z = z;
			x = right.x * m11 + right.z * m13;
			z = -right.x * m13 + right.z * m11;
			right.x = x;
			right.z = z;
			// Accepts pos only when its offset strictly separates the two rotated edges, so a
			// point exactly on an edge matches here but is included by GetSectorForPos.
			if (((v.z * right.x - v.x * right.z) * (v.z * left.x - v.x * left.z) < 0))
			{
				return attackSectors[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Characters preparing to die are ignored entirely and no event is raised.
	/// </summary>
	public void Occupy(Character character)
	{
		if (character.IsPreparingToDeath)
		{
			return;
		}
		if (_characterId == -1 || _characterId == character.Id)
		{
			_characterId = character.Id;
		}
		else
		{
			// The existing occupant is kept; OnStateChanged still fires afterwards.
			Debug.LogWarning("Cell is already occupied by character with ID: " + _characterId);
		}
		if (OnStateChanged != null)
		{
			OnStateChanged();
		}
	}

	public bool CharacterCanOccupy(Character character)
	{
		return _characterId == character.Id || _characterId == -1;
	}

	public bool IsOccupied(Character character)
	{
		return _characterId == character.Id;
	}

	public bool IsOccupiedByCharacter()
	{
		return _characterId != -1;
	}

	public bool IsOccupiedByItem()
	{
		return _itemId != -1;
	}

	public static bool IsOccupiedByCharacter(Cell cell)
	{
		return cell.IsOccupiedByCharacter();
	}

	public void Release(Character character)
	{
		if (_characterId == character.Id)
		{
			_characterId = -1;
			if (OnStateChanged != null)
			{
				OnStateChanged();
			}
		}
	}

	/// <summary>
	/// Overwrites any previous fire id without a check, then raises OnStateChanged.
	/// </summary>
	public void Occupy(Fire fire)
	{
		_fireId = fire.Id;
		if (OnStateChanged != null)
		{
			OnStateChanged();
		}
	}

	public bool IsOccupied(Fire fire)
	{
		return _fireId == fire.Id;
	}

	public bool IsOccupiedByFire()
	{
		return _fireId != -1;
	}

	public static bool IsEnabledForFire(Cell cell)
	{
		return cell.IsOccupiedByFire() || cell.IsOccupiedByFixPoint();
	}

	/// <summary>
	/// Reads the raw Cargo bit, so a locked cargo cell still qualifies here even though IsCargoCell
	/// reports false.
	/// </summary>
	public static bool IsEnabledForFix(Cell cell)
	{
		return cell.IsOccupiedByFire() || cell.IsOccupiedByFixPoint() || (cell.cellType & ECellType.Cargo) != 0;
	}

	public static bool IsOccupiedByFire(Cell cell)
	{
		return cell.IsOccupiedByFire();
	}

	public void Release(Fire fire)
	{
		if (_fireId == fire.Id)
		{
			_fireId = -1;
			if (OnStateChanged != null)
			{
				OnStateChanged();
			}
		}
	}

	/// <summary>
	/// Item and fix point occupancy change silently: neither Occupy nor Release for them raises
	/// OnStateChanged.
	/// </summary>
	public void Occupy(IGridableItem item)
	{
		_itemId = item.Id;
	}

	public void Release(IGridableItem item)
	{
		if (_itemId == item.Id)
		{
			_itemId = -1;
		}
	}

	public void Occupy(FixPoint fixPoint)
	{
		_fixPointId = fixPoint.Id;
	}

	public bool IsOccupied(FixPoint fixPoint)
	{
		return _fixPointId == fixPoint.Id;
	}

	public bool IsOccupiedByFixPoint()
	{
		return _fixPointId != -1;
	}

	/// <summary>
	/// Character occupancy is not checked here, and a locked cargo cell does not count as cargo.
	/// </summary>
	public bool AllowForCharacterSpawn()
	{
		return !IsDisabled &&
			!IsCargoCell &&
			!IsOccupiedByItem() &&
			!IsTurretCell &&
			!IsDeviceCell;
	}

	public static bool IsOccupiedByFixPoint(Cell cell)
	{
		return cell.IsOccupiedByFixPoint();
	}

	public void Release(FixPoint fixPoint)
	{
		if (_fixPointId == fixPoint.Id)
		{
			_fixPointId = -1;
		}
	}

	/// <summary>
	/// Fix points are not counted as occupants here.
	/// </summary>
	public bool IsOccupiedByAny
	{
		get { return _characterId != -1 || _fireId != -1 || _itemId != -1; }
	}
		
	#region IDestroyable implementation

	/// <summary>
	/// Dropping the callback stops the cell from keeping its subscribers alive or calling them
	/// later.
	/// </summary>
	public void Destroy()
	{
		OnStateChanged = null;
	}

	#endregion
}

/// <summary>
/// Serialized cell layout that the Cell constructor copies from.
/// </summary>
[System.Serializable]
public class CellContext
{
	public ECellType cellType;

	public int column;

	public int row;

	public float cellSize;

	public AttackSector[] attackSectors;

	public float altitudeOffset;

	public float actionAngle;
}
