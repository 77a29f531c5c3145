using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Здесь могут обрабатывать ивенты с контейнерами, RM-60 например.
/// </summary>
public interface IItemDropHandler : IEventSystemHandler
{
	/// <summary>
	/// The holder that receives items dropped on this handler.
	/// </summary>
	IItemHoldable Holder { get; }

	/// <summary>
	/// Returns a transaction describing the move from the origin holder.
	/// </summary>
	ITransaction OnDropItem(IItemable item, IItemHoldable origin);
}
