/*
 * Models a slot on a tactical point that one IAttachable can occupy and one can reserve. Every
 * slot sits in a static list whose index is its SlotId, so an attachable only stores that number.
 * Attach and Reserve both go through IsAvailableFor; attaching first releases the attachable from
 * any earlier slot, then records this slot's id on it and drops its reservation here. UpdateLogic,
 * run each tick, detaches an occupant that has moved off or is dying, frees a reservation whose
 * holder has no HP left, then fires the update callback.
 */
using UnityEngine;

public class TacticalPointSlot : IWalkable, IPositionProvider
{
	public delegate void OnEnterSlot( TacticalPointSlot slot, IAttachable attachable );
	public delegate void OnLeaveSlot( TacticalPointSlot slot, IAttachable attachable );

	public delegate void OnSlotUpdate( TacticalPointSlot slot );

	public OnSlotUpdate OnSlotUpdateCallback { get; set; }
	public OnEnterSlot OnEnterSlotCallback { get; set; }
	public OnLeaveSlot OnLeaveSlotCallback { get; set; }

	public int SlotId
	{
		get { return _id; }
		set { _id = value; }
	}

	/// <summary>
	/// Kept apart from SlotId; the tests expect it to equal the owning point's ParentNodeId.
	/// </summary>
	public int Id { get; set; }
	/// <summary>
	/// The slot's relation to its owning point as first built: a unit direction, its horizontal
	/// angle and the distance, from which the slot is placed again when the point moves or turns.
	/// </summary>
	public Vector3 InitialDirection { get; set; }
	public Vector3 InitialPosition { get; set; }
	public float AngleToParent { get; set; }
	public float MagnitudeToParent { get; set; }

	Vector3 _position;

	public Vector3 Position
	{
		get { return _position; }
		set { _position = value; }
	}

	private IAttachable _attached;
	private IAttachable _reservedBy;

	private ETacticalPointSlotKind _kind;

	public ETacticalPointSlotKind Kind
	{
		get { return _kind; }
		set { _kind = value; }
	}

	private ETacticalPointSlotPose _pose;

	public ETacticalPointSlotPose Pose
	{
		get { return _pose; }
		set { _pose = value; }
	}

	public IAttachable ReservedFor
	{
		get { return _reservedBy; }
	}

	public IAttachable Attached
	{
		get { return _attached; }
	}

	public bool IsActive { get; set; }

	/// <summary>
	/// Free for anyone: active, with no occupant and no reservation.
	/// </summary>
	public bool IsAvailable
	{
		get { return IsActive && (_attached == null) && (_reservedBy == null); }
	}

	/// <summary>
	/// Serves as both the attach range and the drift limit in UpdateLogic.
	/// </summary>
	public const float Radius = 1f;

	public TacticalPointSlot( Vector3 position, bool active = true, ETacticalPointSlotKind kind = ETacticalPointSlotKind.Primary,
	                          ETacticalPointSlotPose pose = ETacticalPointSlotPose.Stand )
	{
		LifetimeManager.SetValue( this, string.Empty );

		IsActive = active;
		Kind = kind;
		Pose = pose;
		_position = position;

		// The id is the index the slot is about to take in AllSlots; AddToSlotsManager sets the
		// same value again.
		_id = AllSlots.Count;

		AddToSlotsManager( this );
	}

	private int _id = -1;

	/// <summary>
	/// Registry of every constructed slot, indexed by SlotId and shared by all instances until
	/// Fini.
	/// </summary>
	private static readonly System.Collections.Generic.List<TacticalPointSlot> AllSlots = new System.Collections.Generic.List<TacticalPointSlot>();

	public bool AttachIfInRangeAndAvailable( IAttachable attachable )
	{
		if ( Vector3.Distance( attachable.Position, Position ) <= Radius )
			return Attach( attachable );
		else
			return false;
	}

	/// <summary>
	/// Order matters: the attachable leaves the slot its current SlotId names before it gets this
	/// slot's id. Done the other way round, DetachFromSlot would find this slot and undo the attach
	/// at once. Fails if the slot already has any occupant, this attachable included.
	/// </summary>
	public bool Attach( IAttachable attachable )
	{
		if ( IsAvailableFor( attachable ) )
		{
			DetachFromSlot( attachable );
			_attached = attachable;
			_attached.SlotId = _id;
			FreeReserved( attachable );

			if ( OnEnterSlotCallback != null )
			{
				OnEnterSlotCallback( this, attachable );
			}

			return true;
		}

		return false;
	}

	public bool IsAttached( IAttachable attachable )
	{
		return attachable == _attached;
	}

	public bool Detach( IAttachable attachable )
	{
		// The attachable is told to leave first, and the leave callback still receives it before
		// the field is cleared.
		if ( attachable == _attached )
		{
			_attached.DetachFromSlot( SlotId );

			if ( OnLeaveSlotCallback != null )
			{
				OnLeaveSlotCallback( this, _attached );
			}

			_attached = null;
			return true;
		}

		return false;
	}

	public void UpdateLogic( float dt )
	{
		if ( _attached != null )
		{
			// The squared distance is tested against Radius; with a radius of 1 this equals
			// distance > 1, matching the <= test in AttachIfInRangeAndAvailable.
			if ( ( _attached.Position - Position ).sqrMagnitude > Radius || _attached.PrimaryState == BaseState.Factory.PrepareDeath ||
					 _attached.PrimaryState == BaseState.Factory.Death )
				Detach( _attached );
		}

		if ( _reservedBy != null && _reservedBy.Hp <= 0f )
			FreeReserved( _reservedBy );
		
		if ( OnSlotUpdateCallback != null )
		{
			OnSlotUpdateCallback( this );
		}
	}

	public bool FreeReserved( IAttachable reserver )
	{
		if ( reserver == _reservedBy )
		{
			_reservedBy = null;
			return true;
		}

		return false;
	}

	public bool Reserve( IAttachable reserver )
	{
		if ( IsAvailableFor( reserver ) )
		{
			_reservedBy = reserver;
			return true;
		}

		return false;
	}

	public bool IsReservedFor( IAttachable requester )
	{
		return _reservedBy == requester;
	}

	/// <summary>
	/// requesterIsAttached lets the current occupant count as available; a reservation held by the
	/// requester itself does not block it.
	/// </summary>
	public bool IsAvailableFor( IAttachable requester, bool requesterIsAttached = false )
	{
		return IsActive && ( _attached == null || ( requesterIsAttached && _attached == requester ) ) && ( _reservedBy == null || _reservedBy == requester );
	}

	public void Destroy()
	{
		if ( _attached != null )
			Detach( _attached );
	}

	public Vector3 GetWorldPosition()
	{
		return _position;
	}

	public Vector3 GetDummyWorldPosition()
	{
		return _position;
	}

	/// <summary>
	/// A slot has no neighbours in the walk graph.
	/// </summary>
	public int GetAdjacentCount( EGraphKind graphKind = EGraphKind.Bidriectional )
	{
		return 0;
	}

	public IWalkable GetAdjacent( int i, EGraphKind graphKind = EGraphKind.Bidriectional )
	{
		return null;
	}

	public static bool FreeReservedById( int id, IAttachable attachable )
	{
		// Negative ids mean no slot.
		if ( id >= 0 )
		{
			TacticalPointSlot slot = FindSlotById( id );
			if ( slot != null )
				return slot.FreeReserved( attachable );
		}

		return false;
	}

	public static bool DetachFromSlot( IAttachable attachable )
	{
		int slotId = attachable.SlotId;
		if ( slotId >= 0 )
		{
			TacticalPointSlot slot = FindSlotById( slotId );
			if ( slot != null )
				return slot.Detach( attachable );
		}

		return false;
	}

	private static int AddToSlotsManager( TacticalPointSlot slot )
	{
		slot.SlotId = AllSlots.Count;
		AllSlots.Add( slot );

		return slot.SlotId;
	}

	public static TacticalPointSlot FindSlotById( int id )
	{
		// Ids outside the list give null.
		return ( id >= 0 && id < AllSlots.Count ) ? AllSlots[id] : null;
	}

	/// <summary>
	/// After clearing, the next constructed slot gets id 0 again.
	/// </summary>
	public static void Fini()
	{
		AllSlots.Clear();
	}
}
