/*
 * Base for a drag-and-drop move of one item between grids; subclasses handle the drop and the
 * undo. GetTransactionType sorts each grid pair by id: zero and up is cargo, CharacterGridId is
 * the character and StoreGridId is the store.
 */
using UnityEngine;

abstract public class MoveItemSession
{
	private const int CharacterGridId = -11;
	private const int StoreGridId = -12;

	abstract public void OnDrop(Grid grid, Cell cell);
	abstract public void Rollback();

	protected MoveItemSession(IItemable movedItem, Grid grid, Cell cell)
	{
		item = movedItem;
	}

	/// <summary>
	/// Moves within or between cargo and the character, and moves within the store, give Move.
	/// Moves from the store give Buy and moves into it give Sell. For example, origin StoreGridId
	/// with destination 2 gives Buy, and any other negative id gives Fail.
	/// </summary>
	public static ITransactionType GetTransactionType(Grid origin, Grid destination)
	{
		// Cargo - Cargo
		if (origin.Id >= 0 && destination.Id >= 0)
			return ITransactionType.Move;

		// Cargo - Character
		if (origin.Id >= 0 && destination.Id == CharacterGridId)
			return ITransactionType.Move;

		// Character - Character
		if (origin.Id == CharacterGridId && destination.Id == CharacterGridId)
			return ITransactionType.Move;

		// Character - Cargo
		if (origin.Id == CharacterGridId && destination.Id >= 0)
			return ITransactionType.Move;

		// Store - Store
		if (origin.Id == StoreGridId && destination.Id == StoreGridId)
			return ITransactionType.Move;

		// Store - Character
		if (origin.Id == StoreGridId && destination.Id == CharacterGridId)
			return ITransactionType.Buy;

		// Store - Cargo
		if (origin.Id == StoreGridId && destination.Id >= 0)
			return ITransactionType.Buy;

		// Character - Store
		if (origin.Id == CharacterGridId && destination.Id == StoreGridId)
			return ITransactionType.Sell;

		// Cargo - Store
		if (origin.Id >= 0 && destination.Id == StoreGridId)
			return ITransactionType.Sell;

		return ITransactionType.Fail;
	}

	protected IItemable item;

}
