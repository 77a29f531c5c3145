using System.Diagnostics.CodeAnalysis;
using UnityEngine;

/// <summary>
/// Portrait of a person supporting dropping inventory items from person who is a holder of such a container.
/// </summary>
public class NUPortraitItemDropHandler : MonoBehaviour, IItemDropHandler
{
	private IContainerItem _itemHolder;

	/// <summary>
	/// Call this first before any other methods of drop interface.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Caller is responsible.")]
	public void Init(IContainerItem person)
	{
		// The portrait has no holder until this runs, so Holder and OnDropItem depend on Init
		// being called first.
		_itemHolder = person;
	}

	#region IItemDropHandler members

	public IItemHoldable Holder
	{
		get { return _itemHolder; }
	}

	/// <summary>
	/// Builds the move as a transaction without executing it, so the caller decides when to run it.
	/// The destination is always the holder given to Init.
	/// </summary>
	public ITransaction OnDropItem(IItemable item, IItemHoldable origin)
	{
		return new MoveItemTransaction(item, origin, _itemHolder);
	}

	#endregion
}
