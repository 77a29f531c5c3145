using UnityEngine;

/// <summary>
/// Интерфейс базовый для всех объектов, могущих быть прикрепленными к слоту.
/// </summary>
public interface IAttachable
{
	Vector3 Position { get; set; }
	float Hp { get; }
	int Id { get; }
	/// <summary>
	/// Settable slot and tactical point ids record where the object is attached.
	/// </summary>
	int SlotId { get; set; }
	int TacticalPointId { get; set; }

	ESide Side { get; }
	BaseState PrimaryState { get; }
	/// <summary>
	/// The pose is settable, so a slot can change how the object sits in it.
	/// </summary>
	ETacticalPointSlotPose Pose{ get; set; }

	/// <summary>
	/// Detaches from the given slot id.
	/// </summary>
	void DetachFromSlot(int slotId);
}
