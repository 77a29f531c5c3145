/// <summary>
/// A single-item slot tied to one cell position, which it keeps as its own copy.
/// </summary>
public class TurretSlot : ItemSlotHolder {
	public CellPositionContext CellPosition { get; private set; }

	public TurretSlot(EItemType acceptableMask, CellPositionContext cell) : base(acceptableMask) {
		CellPosition = new CellPositionContext(cell);
	}
}
